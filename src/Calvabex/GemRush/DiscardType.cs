namespace Calvabex.GemRush {
	/// <summary>
	/// Each gem-named value equals its Gem; the others lie outside the gem range.
	/// </summary>
	public enum DiscardType {
		None = -1,
		One = -2,
		AnyAmount = -3,
		All = -4,
		OrichalcumOrDiamond = -5,
		FireRuby = Gem.FireRuby,
		Obsidian = Gem.Obsidian,
		Permafrost = Gem.Permafrost,
		Electrum = Gem.Electrum,
		Soulstone = Gem.Soulstone,
		RawHope = Gem.RawHope,
		StarTear = Gem.StarTear,
		Diamond = Gem.Diamond,
		Echoglass = Gem.Echoglass,
		Warpstone = Gem.Warpstone,
		Orichalcum = Gem.Orichalcum,
	}
}
