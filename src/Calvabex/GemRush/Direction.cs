namespace Calvabex.GemRush {
	/// <summary>
	/// Counter-clockwise, so one rotation step turns North into West, and opposite sides differ
	/// by two.
	/// </summary>
	public enum Direction {
		North = 0,
		West = 1,
		South = 2,
		East = 3,
	}
}
