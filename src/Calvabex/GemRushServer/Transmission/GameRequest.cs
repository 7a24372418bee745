/*
 * Describes a game to create: player colors, flags, description and time limits, each with a
 * preset default.
 */
using System;

namespace Calvabex.GemRushServer.Transmission {
	
	[Serializable]
	public class GameRequest {
		public int[] playerColors;
		public GameFlags flags;

		public string description = "Just Another Game";

	  public int turnTime = 100000;
	  public int gameTime = 200000;

	  public GameRequest() {}
	}
}
