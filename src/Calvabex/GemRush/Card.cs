using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush {
	/// <summary>
	/// One instance per id, shared by every pile (Cards.deck[id]).
	/// </summary>
	public class Card {
		public int id;
		/// <summary>
		/// Zero to two gems.
		/// </summary>
		public Gem[] gems;

		public Card(int id, params Gem[] gems) {
			this.id = id;
			this.gems = gems;
		}

		/// <summary>
		/// The gems the card pays with for p: the transmogrified gems while a skill has changed
		/// it, else its own gems plus any extra from p's skill.
		/// </summary>
		public IEnumerable<Gem> CurrentGems(GameState gs, Player p) {
			if (gs.transmogrifiedCard == this) return gs.TransmogrifiedGems;
			Gem? extra = ExtraGemForPlayer(p);
			if (extra == null) return gems;
			return gems.Concat(new[] { extra.Value });
		}

		/// <summary>
		/// Evocation adds the player's colour to every card; Permeation adds an Orichalcum to
		/// cards that have the player's colour.
		/// </summary>
		public Gem? ExtraGemForPlayer(Player p) {
			if (p == null) return null;
			if (p.HasSkill(Skill.Evocation)) return p.colorGem;
			if (p.HasSkill(Skill.Permeation) && gems.Contains(p.colorGem)) return Gem.Orichalcum;
			return null;
		}
	}
}
