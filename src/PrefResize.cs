/*
 * Sets this transform's local scale from a bool preference, "UI.Enlarge" by default, choosing
 * onSize for true and offSize for false.
 */
using UnityEngine;

public class PrefResize : PrefWatcher<bool> {
  public Vector3 onSize = Vector3.one;
  public Vector3 offSize = Vector3.one;

  public bool scalesAreRelative = true;
  protected Vector3 originalScale;
  protected bool initialized;

  public PrefResize() {
    this.prefName = "UI.Enlarge";
  }

  protected void Init() {
    if (!initialized) {
      originalScale = transform.localScale;
      initialized = true;
    }
  }

  protected override void Set(bool newValue) {
    if (scalesAreRelative) {
      Init();
      // Relative mode combines the chosen size with the starting scale, which is recorded once on
      // first use.
      transform.localScale = originalScale.ComponentMultiply(newValue ? onSize : offSize);
    } else {
      transform.localScale = newValue ? onSize : offSize;
    }
  }
}
