namespace Calvabex.GemRush {
	/// <summary>
	/// Apart from PerRawHope, the values are the points themselves.
	/// </summary>
	public enum PointEffect {
		None = 0,
		MinusOne = -1,
		One = 1,
		Two = 2,
		PerRawHope = 100,
	}

	public enum SpecialDrawAmount {
		Normal = 0,
		DrawUpTo,
		AmountDiscarded,
		AmountInHand,
		PlayersAheadInScore,
	}
}
