namespace Calvabex.GemRush {
	/// <summary>
	/// The values are stored and sent (player colours, art arrays): 0-6 are the standard gems,
	/// which are also the player colours, and Echoglass is 8.
	/// </summary>
	public enum Gem {
		FireRuby = 0,
		Obsidian = 1,
		Permafrost = 2,
		Electrum = 3,
		Soulstone = 4,
		RawHope = 5,
		StarTear = 6,
		Diamond = 7,
		Echoglass = 8,
		Warpstone = 9,
		Orichalcum = 10,
	}
}
