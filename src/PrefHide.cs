/*
 * Drives a HideGroup from a bool preference, where true hides and false shows. Start applies the
 * current value instantly and subscribes to changes; OnDestroy unsubscribes.
 */
using UnityEngine;

public class PrefHide : HideGroup {
  public string prefName = "UI.Enlarge";
  public Pref<bool> pref {get; protected set;}

  protected override void Start() {
    base.Start();
    if (PrefManager.one != null) {
      pref = PrefManager.Get<bool>(prefName);
      if (pref == null) {
        Debug.LogError("Couldn't find bool pref '" + prefName + "'", gameObject);
        // Returns before subscribing, and pref stays null, so OnDestroy has nothing to undo.
        return;
      }
      SetHidden(pref.Value, 0, defaultEase);
      pref.OnValueChanged += SetHidden;
    }
    else Debug.LogError("Couldn't find PrefManager", gameObject);
  }
  
  protected virtual void OnDestroy() {
    if (pref != null) pref.OnValueChanged -= SetHidden;
  }
}
