using UnityEngine;

// List of CanvasGroups we can disable all or enable all, for example when opening a modal and then closing it
public class DisableCanvases : MonoBehaviour {

  public CanvasGroup[] canvasGroups;

  bool[] wasInteractable;
  bool currentlyDisabled;

  public void DisableAll() {
    // Repeated DisableAll calls are ignored, so the saved states are not overwritten with
    // all-false.
    if (canvasGroups != null && canvasGroups.Length > 0 && !currentlyDisabled) {
      currentlyDisabled = true;
      wasInteractable = new bool[canvasGroups.Length];
      for (int i = 0; i < canvasGroups.Length; i++) {
        // Saves each group's state, so EnableAll restores groups that were already
        // non-interactable as non-interactable.
        wasInteractable[i] = canvasGroups[i].interactable;
        canvasGroups[i].interactable = false;
      }
    }
  }

  public void EnableAll() {
    // Does nothing unless DisableAll ran first, so wasInteractable is always filled here.
    if (canvasGroups != null && canvasGroups.Length > 0 && currentlyDisabled) {
      currentlyDisabled = false;
      for (int i = 0; i < canvasGroups.Length; i++) {
        canvasGroups[i].interactable = wasInteractable[i];
      }
    }
  }
}
