/*
 * Shows and hides a Graphic by cross-fading its color multiplier, alpha included, in unscaled
 * time.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class HideColorCrossfade : Hideable {
  public Color visibleMult = Color.white;
  public Color hiddenMult = Color.black;

  /// <summary>
  /// Set by either transition. Start uses it to skip the instant show when a transition already
  /// ran, for example the Hide(0) from hideOnStart in base.Start.
  /// </summary>
  bool faded;

  protected override void Start() {
    base.Start();
    if (!faded) _Show(0, LeanTweenType.linear);
  }

  protected override void _Show(float time, LeanTweenType ease) {
    var g = GetComponent<Graphic>();
    g.CrossFadeColor(visibleMult, time, ignoreTimeScale: true, useAlpha: true);
    faded = true;
  }

  protected override void _Hide(float time, LeanTweenType ease) {
    var g = GetComponent<Graphic>();
    g.CrossFadeColor(hiddenMult, time, ignoreTimeScale: true, useAlpha: true);
    faded = true;
  }
}
