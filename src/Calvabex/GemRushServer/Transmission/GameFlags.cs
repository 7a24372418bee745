namespace Calvabex.GemRushServer.Transmission {

	/// <summary>
	/// Bits 0-3 hold the mode (Crisis), bits 4-7 the skill mode (GameSetupFlags) and bits 8-15 the
	/// target score, 0 meaning the default.
	/// </summary>
	[System.Flags]
	public enum GameFlags {
		None = 0,
		Crisis = 1 << 0,
		SkillModeMask = 0xf0,
		TargetScoreMask = 0xff00,
		TargetScoreOffset = 8,
	}
}
