/*
 * Tweens a RectTransform's local scale between its starting scale and a hidden scale. Init records
 * the starting scale once, from Awake or from the first transition. Each new tween cancels the
 * previous one.
 */
using UnityEngine;

public class HideScale : Hideable {
  public Vector3 hiddenScale = Vector3.zero;
  public bool scaleIsRelative = true;

  Vector3 originalScale;
  int tweenID;
  bool initialized;

  void Awake() {
    Init();
  }

  void Init() {
    if (!initialized) {
      initialized = true;
      originalScale = GetComponent<RectTransform>().localScale;
    }
  }

  protected override void _Show(float time, LeanTweenType ease) {
    Init();
    var rect = GetComponent<RectTransform>();
    LeanTween.cancel(tweenID);
    tweenID = LeanTween.scale(rect, originalScale, time).setEase(ease).uniqueId;
  }

  protected override void _Hide(float time, LeanTweenType ease) {
    Init();
    var rect = GetComponent<RectTransform>();
    LeanTween.cancel(tweenID);
    // In relative mode, hiddenScale multiplies the original scale per component: an original of
    // (2,2,1) with hiddenScale (0.5,0.5,1) gives (1,1,1). Otherwise hiddenScale is the absolute
    // target.
    var relativeScale = scaleIsRelative ? originalScale : Vector3.one;
    tweenID = LeanTween.scale(rect, Vector3.Scale(hiddenScale, relativeScale), time).setEase(ease).uniqueId;
  }
}
