/// <summary>
/// Data for a click pattern (buttons, repetitions, duration, mixed flag, touch limit) and a hold
/// pattern without repetitions and duration.
/// </summary>
public struct ComplexClickPattern {
	public ComplexButton.Buttons buttons;
	public int repetitions;
	public float duration;
	public bool mixed;
	public int maxTouches;
}

public struct ComplexHoldPattern {
	public ComplexButton.Buttons buttons;
	public bool mixed;
	public int maxTouches;
}
