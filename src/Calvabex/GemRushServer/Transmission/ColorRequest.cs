/*
 * Asks for a color, given as an int, for the player with playerID.
 */
using System;

namespace Calvabex.GemRushServer.Transmission {
	[Serializable]
	public class ColorRequest {
		public long playerID;
		public int color;

		public ColorRequest(long playerID, int color) {
			this.playerID = playerID;
			this.color = color;
		}
	}
}
