using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush {
	/// <summary>
	/// A pile of cards; the top is the end of the list.
	/// </summary>
	public class CardPile : List<Card> {
		/// <summary>
		/// True if every id is in the pile, each named once.
		/// </summary>
		public bool ContainsIDs(int[] ids) {
			if (ids.Distinct().Count() != ids.Length) return false;
			return ids.All(id => Exists(card => card.id == id));
		}

		/// <summary>
		/// Removes the cards with these ids and returns them in the order of ids.
		/// </summary>
		public IEnumerable<Card> RemoveIDs(int[] ids) {
			List<Card> removed = new List<Card>();
			foreach (int id in ids) {
				int index = FindIndex(card => card.id == id);
				if (index < 0) continue;
				removed.Add(this[index]);
				RemoveAt(index);
			}
			return removed;
		}

		/// <summary>
		/// The ids in pile order, as a copy that later changes to the pile leave alone.
		/// </summary>
		public IEnumerable<int> CardIDs() {
			return ConvertAll(card => card.id);
		}
	}
}
