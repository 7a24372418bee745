/*
 * Where cards sit for ReportCardsMoved; the seven hands come first, in player-number order.
 */
namespace Calvabex.GemRush {
	public enum CardLocation {
		Player0Hand = 0,
		Player1Hand,
		Player2Hand,
		Player3Hand,
		Player4Hand,
		Player5Hand,
		Player6Hand,
		DrawPile,
		DiscardPile,
		BurnPile,
		Revealed,
	}

	public static class CardLocations {
		public static CardLocation HandOfPlayer(int playerNum) {
			// For example, player 2 gives Player2Hand.
			return CardLocation.Player0Hand + playerNum;
		}
	}
}
