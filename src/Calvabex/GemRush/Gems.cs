using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Calvabex.GemRush {
	/// <summary>
	/// One letter per gem, used by the room sheet's door costs, the TMP sprite names and the
	/// "D"+letter dwarf sprites.
	/// </summary>
	public static class Gems {
		public const int AllCount = 11;

		static readonly Gem[] all = (Gem[])Enum.GetValues(typeof(Gem));
		static readonly Gem[] standard = {
			Gem.FireRuby, Gem.Obsidian, Gem.Permafrost, Gem.Electrum, Gem.Soulstone, Gem.RawHope, Gem.StarTear
		};
		// Indexed by the Gem value.
		const string abbrevs = "ROPESHTDGWA";
		static readonly string[] names = {
			"Fire Ruby", "Obsidian", "Permafrost", "Electrum", "Soulstone", "Raw Hope", "Star Tear",
			"Diamond Dust", "Echoglass", "Warpstone", "Orichalcum"
		};

		public static IEnumerable<Gem> All => all;
		/// <summary>
		/// The seven standard gems, which are also the player colours.
		/// </summary>
		public static IEnumerable<Gem> Standard => standard;

		public static bool IsStandard(this Gem gem) => gem >= Gem.FireRuby && gem <= Gem.StarTear;
		public static bool IsSpecial(this Gem gem) => !gem.IsStandard();

		public static string Abbrev(Gem gem) => abbrevs[(int)gem].ToString();

		public static string Abbreviate(GemGroup group) {
			StringBuilder result = new StringBuilder();
			foreach (Gem gem in group) result.Append(Abbrev(gem));
			return result.ToString();
		}

		/// <summary>
		/// Reads one letter per gem, e.g. "RRD"; spaces are skipped and an empty text gives no
		/// gems.
		/// </summary>
		public static IEnumerable<Gem> FromAbbrevs(string text) {
			List<Gem> gems = new List<Gem>();
			foreach (char c in text) {
				if (char.IsWhiteSpace(c)) continue;
				int index = abbrevs.IndexOf(c);
				if (index < 0) throw new FormatException("Unknown gem abbreviation '" + c + "' in \"" + text + "\"");
				gems.Add((Gem)index);
			}
			return gems;
		}

		public static string Sprite(Gem gem) => "<sprite name=\"" + Abbrev(gem) + "\">";

		/// <summary>
		/// Replaces each [X] marker of a gem letter with that gem's sprite.
		/// </summary>
		public static string SubSprites(string text) {
			return Regex.Replace(text, @"\[([A-Z])\]", match => {
				int index = abbrevs.IndexOf(match.Groups[1].Value[0]);
				return index < 0 ? match.Value : Sprite((Gem)index);
			});
		}

		public static string Name(this Gem gem) => names[(int)gem];

		public static string Description(this Gem gem) {
			switch (gem) {
				case Gem.Diamond:
					return "Counts as any one standard gem.";
				case Gem.Echoglass:
					return "Counts as one more gem of a standard color already spent at least once for the same cost.";
				case Gem.Warpstone:
					return "Pays for construction beyond your remaining moves, or warps you to any room.";
				case Gem.Orichalcum:
					return "Each usable extra Orichalcum spent on construction earns 1 more point.";
				default:
					return "A standard gem: pays for one " + gem.Name() + " in a cost.";
			}
		}
	}
}
