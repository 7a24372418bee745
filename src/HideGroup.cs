/*
 * Shows or hides a set of Hideables together while the inverted list does the opposite, so one
 * call can swap two panels.
 */
using UnityEngine;
using System.Collections.Generic;

public class HideGroup : Hideable {
	/// <summary>
	/// Neither list may be null; every entry gets the same time and ease.
	/// </summary>
	public List<Hideable> items;
  public List<Hideable> inverted;

  protected override void _Show(float time, LeanTweenType ease) {
    foreach (var h in items) h.Show(time, ease);
    foreach (var h in inverted) h.Hide(time, ease);
  }

  protected override void _Hide(float time, LeanTweenType ease) {
    foreach (var h in items) h.Hide(time, ease);
    foreach (var h in inverted) h.Show(time, ease);
  }
}
