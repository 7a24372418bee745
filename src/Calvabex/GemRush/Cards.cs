using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush {
	public static class Cards {
		/// <summary>
		/// The gem card deck; deck[id].id == id.
		/// </summary>
		public static readonly List<Card> deck = BuildDeck();

		/// <summary>
		/// Per standard colour: 8 single cards, one double, one with Orichalcum and one for each
		/// pair with a later colour; then 6 of each special gem alone and 2 blank cards (117).
		/// </summary>
		static List<Card> BuildDeck() {
			List<Card> cards = new List<Card>();
			Gem[] standard = Gems.Standard.ToArray();
			for (int i = 0; i < standard.Length; i++) {
				for (int n = 0; n < 8; n++) Add(cards, standard[i]);
				Add(cards, standard[i], standard[i]);
				Add(cards, standard[i], Gem.Orichalcum);
				for (int j = i + 1; j < standard.Length; j++) Add(cards, standard[i], standard[j]);
			}
			foreach (Gem special in new[] { Gem.Diamond, Gem.Echoglass, Gem.Warpstone, Gem.Orichalcum }) {
				for (int n = 0; n < 6; n++) Add(cards, special);
			}
			Add(cards);
			Add(cards);
			return cards;
		}

		static void Add(List<Card> cards, params Gem[] gems) {
			cards.Add(new Card(cards.Count, gems));
		}
	}
}
