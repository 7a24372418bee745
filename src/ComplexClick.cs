using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Fires onClick when the clicks on this object match one of clickPatterns (for example a right
/// click, or two left clicks within 0.5 seconds), or when a press matching one of holdPatterns is
/// held for holdTime seconds (a long press on a touch screen). Real time is used.
/// </summary>
public class ComplexClick : ComplexButton, IPointerClickHandler
{
	public ComplexClickPattern[] clickPatterns;
	public ComplexHoldPattern[] holdPatterns;
	public float holdTime = 0.5f;
	public Button.ButtonClickedEvent onClick;

	private struct Click
	{
		public Buttons button;
		public float time;
	}
	private readonly List<Click> recentClicks = new List<Click>();
	private bool holdFired;

	public override void OnPointerDown(PointerEventData eventData)
	{
		base.OnPointerDown(eventData);
		holdFired = false;
	}

	private void Update()
	{
		if (held == Buttons.None || holdFired || downTime + holdTime > Time.realtimeSinceStartup) return;
		foreach (var pattern in holdPatterns)
		{
			if (Suits(held, pattern.buttons, pattern.mixed, pattern.maxTouches))
			{
				holdFired = true;
				onClick.Invoke();
				return;
			}
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// The click that ends a hold which already fired does not count again.
		if (holdFired) return;
		float now = Time.realtimeSinceStartup;
		recentClicks.Add(new Click { button = ButtonOf(eventData), time = now });
		foreach (var pattern in clickPatterns)
		{
			// Counts back from the newest click while the clicks are recent enough and suit the
			// pattern together.
			Buttons pressed = Buttons.None;
			int count = 0;
			for (int i = recentClicks.Count - 1; i >= 0 && recentClicks[i].time + pattern.duration >= now; i--)
			{
				if (!Suits(pressed | recentClicks[i].button, pattern.buttons, pattern.mixed, pattern.maxTouches)) break;
				pressed |= recentClicks[i].button;
				count++;
			}
			if (count > 0 && count >= pattern.repetitions)
			{
				recentClicks.Clear();
				onClick.Invoke();
				return;
			}
		}
	}
}
