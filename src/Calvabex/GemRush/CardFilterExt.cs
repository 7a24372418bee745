/*
 * Wraps a plain card predicate as a Subsequence.CardFilter that ignores its GameState argument.
 */
using Calvabex.GemRush;

namespace Calvabex.GemRush {
	public static class CardFilterExt {
		public static Subsequence.CardFilter ToFilter(this System.Predicate<Card> predicate) =>
		  new Subsequence.CardFilter((Card card, GameState gs) => predicate(card));
	}
}
