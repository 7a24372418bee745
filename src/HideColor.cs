/*
 * Tweens this UI element's color between hiddenColor and the color it had when Init ran. Init
 * records that color once, from an Image, else from a RawImage, else white. Each show or hide
 * cancels the running tween before starting a new one.
 */
using UnityEngine;

public class HideColor : Hideable {
  public Color hiddenColor = Color.black;

  protected Color originalColor;
  protected int tweenID;
  /// <summary>
  /// Guards Init so the original color is captured only once.
  /// </summary>
  protected bool initialized;

  protected virtual void Awake() {
    Init();
  }

  protected virtual void Init() {
    if (!initialized) {
      initialized = true;
      var image = GetComponent<UnityEngine.UI.Image>();
      if (image == null) {
        var raw = GetComponent<UnityEngine.UI.RawImage>();
        originalColor = (raw == null) ? Color.white : raw.color;
      } else {
        originalColor = image.color;
      }
    }
  }

  protected override void _Show(float time, LeanTweenType ease) {
    // Cancelling first keeps an unfinished tween from fighting the new one.
    LeanTween.cancel(tweenID);
    tweenID = LeanTween.color(GetComponent<RectTransform>(), originalColor, time)
        .setEase(ease).uniqueId;
  }

  protected override void _Hide(float time, LeanTweenType ease) {
    LeanTween.cancel(tweenID);
    tweenID = LeanTween.color(GetComponent<RectTransform>(), hiddenColor, time)
        .setEase(ease).uniqueId;
  }
}
