using System;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Base for pointer components that tell buttons apart. Tracks the pointers now down on this
/// object: which buttons, how many, the most at once since the first went down, and when that was
/// (real time).
/// </summary>
public class ComplexButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
	[Flags]
	public enum Buttons
	{
		None = 0,
		Left = 1,
		Right = 2,
		Middle = 4,
	}

	protected Buttons held;
	protected int pointersDown;
	protected int mostPointersDown;
	protected float downTime;

	public static Buttons ButtonOf(PointerEventData eventData)
	{
		switch (eventData.button)
		{
			case PointerEventData.InputButton.Right: return Buttons.Right;
			case PointerEventData.InputButton.Middle: return Buttons.Middle;
			default: return Buttons.Left;
		}
	}

	/// <summary>
	/// Whether the pressed buttons suit a pattern: each is one the pattern takes, more than one
	/// only when mixed, and no more pointers at once than maxTouches (0 for any number).
	/// </summary>
	protected bool Suits(Buttons pressed, Buttons allowed, bool mixed, int maxTouches)
	{
		if (pressed == Buttons.None || (pressed & ~allowed) != 0) return false;
		if (!mixed && (pressed & (pressed - 1)) != 0) return false;
		return maxTouches <= 0 || mostPointersDown <= maxTouches;
	}

	public virtual void OnPointerDown(PointerEventData eventData)
	{
		if (pointersDown == 0)
		{
			downTime = Time.realtimeSinceStartup;
			mostPointersDown = 0;
		}
		pointersDown++;
		mostPointersDown = Mathf.Max(mostPointersDown, pointersDown);
		held |= ButtonOf(eventData);
	}

	public virtual void OnPointerUp(PointerEventData eventData)
	{
		pointersDown = Mathf.Max(0, pointersDown - 1);
		if (pointersDown == 0) held = Buttons.None;
	}
}
