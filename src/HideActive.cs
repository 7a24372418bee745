/*
 * Shows and hides by turning the GameObject on or off at once, ignoring time and ease.
 */
using UnityEngine;

public class HideActive : Hideable {
	
  protected override void _Show(float time, LeanTweenType ease) {
    gameObject.SetActive(true);
  }

  protected override void _Hide(float time, LeanTweenType ease) {
    gameObject.SetActive(false);
  }
}
