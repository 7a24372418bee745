/*
 * Passes a Hideable's show and hide events on to UnityEvents set in the inspector, using a
 * Hideable on the same object when none is assigned. Every Show or Hide call triggers them, not
 * only changes of state.
 */
using UnityEngine;
using UnityEngine.Events;

public class WhenHidden : MonoBehaviour {
	public Hideable hideable;
  public UnityEvent OnShow;
  public UnityEvent OnHide;

  void Awake() {
    // Runs in Awake, so the hideable must be assigned or already on this object by then.
    if (hideable == null) hideable = GetComponent<Hideable>();
    if (hideable != null) {
      hideable.onShow += UponShow;
      hideable.onHide += UponHide;
    }
  }

  void OnDestroy() {
    // Unsubscribing stops the hideable from calling into a destroyed component.
    if (hideable != null) {
      hideable.onShow -= UponShow;
      hideable.onHide -= UponHide;
    }
  }

  protected void UponShow(float time, LeanTweenType ease) {OnShow.Invoke();}
  protected void UponHide(float time, LeanTweenType ease) {OnHide.Invoke();}
}
