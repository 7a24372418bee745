/*
 * Slides a RectTransform between its starting anchored position and that position plus offset.
 * Init records the origin once, whether it runs from Awake or from the first show or hide.
 */
using UnityEngine;

public class HideOffset : Hideable {

  public Vector2 offset;

  Vector2 origin;
  int tweenID;
  bool initialized;

  void Awake() {
    Init();
  }

  void Init() {
    if (!initialized) {
      initialized = true;
      origin = GetComponent<RectTransform>().anchoredPosition;
    }
  }

  protected override void _Show(float time, LeanTweenType ease) {
    Init();
    var rect = GetComponent<RectTransform>();
    LeanTween.cancel(tweenID);
    // Returns to the recorded origin and first cancels any slide still running.
    tweenID = LeanTween.move(rect, origin, time).setEase(ease).uniqueId;
  }

  protected override void _Hide(float time, LeanTweenType ease) {
    Init();
    var rect = GetComponent<RectTransform>();
    LeanTween.cancel(tweenID);
    tweenID = LeanTween.move(rect, origin+offset, time).setEase(ease).uniqueId;
  }
}
