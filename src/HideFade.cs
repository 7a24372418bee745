/*
 * Fades a CanvasGroup's alpha between normalAlpha and hiddenAlpha. While it is hidden, interaction
 * and raycast blocking are off, so the faded element does not catch input.
 */
using UnityEngine;

[RequireComponent(typeof(CanvasGroup))]
public class HideFade : Hideable {
  public float normalAlpha = 1;
  public float hiddenAlpha = 0;

  int tweenID;

  protected override void _Show(float time, LeanTweenType ease) {
    var group = GetComponent<CanvasGroup>();
    group.interactable = true;
    group.blocksRaycasts = true;
    LeanTween.cancel(tweenID);
    // A time at or near zero sets alpha directly instead of tweening, and the stored tween id is
    // cleared to 0.
    if (time > Mathf.Epsilon) {
      tweenID = LeanTween.alphaCanvas(group, normalAlpha, time).setEase(ease).uniqueId;
    } else {
      tweenID = 0;
      group.alpha = normalAlpha;
    }
  }

  protected override void _Hide(float time, LeanTweenType ease) {
    var group = GetComponent<CanvasGroup>();
    group.interactable = false;
    group.blocksRaycasts = false;
    LeanTween.cancel(tweenID);
    if (time > Mathf.Epsilon) {
      tweenID = LeanTween.alphaCanvas(group, hiddenAlpha, time).setEase(ease).uniqueId;
    } else {
      tweenID = 0;
      group.alpha = hiddenAlpha;
    }
  }
}
