/*
 * Tweens a RectTransform's sizeDelta between its starting size and shrunkenSize, and can log each
 * target. Init records the starting size once and resolves the placeholder components of
 * shrunkenSize.
 */
using UnityEngine;

public class HideSize : Hideable {
  /// <summary>
  /// A component of -1 means that dimension keeps its size; Init replaces it with the original
  /// value.
  /// </summary>
  public Vector2 shrunkenSize = new Vector2(-1,-1);
  public bool verbose;

  Vector2 originalSize;
  int tweenID;
  bool initialized;

  void Awake() {
    Init();
  }

  void Init() {
    if (!initialized) {
      initialized = true;
      originalSize = GetComponent<RectTransform>().sizeDelta;
      // For example, an original size of (200,50) with shrunkenSize (-1,0) becomes (200,0), so
      // hiding collapses only the height.
      if (Mathf.Approximately(shrunkenSize.x, -1)) shrunkenSize.x = originalSize.x;
      if (Mathf.Approximately(shrunkenSize.y, -1)) shrunkenSize.y = originalSize.y;
    }
  }

  protected override void _Show(float time, LeanTweenType ease) {
    Init();
    var rect = GetComponent<RectTransform>();
    LeanTween.cancel(tweenID);
    tweenID = LeanTween.size(rect, originalSize, time).setEase(ease).uniqueId;
    if (verbose) Debug.Log("Showing to " + originalSize);
  }

  protected override void _Hide(float time, LeanTweenType ease) {
    Init();
    var rect = GetComponent<RectTransform>();
    LeanTween.cancel(tweenID);
    tweenID = LeanTween.size(rect, shrunkenSize, time).setEase(ease).uniqueId;
    if (verbose) Debug.Log("Hiding to " + shrunkenSize);
  }
}
