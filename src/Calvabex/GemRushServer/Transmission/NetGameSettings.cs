namespace Calvabex.GemRushServer.Transmission {
	using System;

	/// <summary>
	/// The settings the lobby owner edits; /modify carries them with gameID, as its URL has none.
	/// </summary>
	[Serializable]
	public class NetGameSettings {
		public long gameID;
		public string description;
		public GameFlags flags;
		public int maxPlayers;
		/// <summary>
		/// Both in seconds: the free time of a turn, and the bank beyond it.
		/// </summary>
		public int turnTime;
		public int gameTime;

		public NetGameSettings() {}
		public NetGameSettings(NetGameSettings other) {
			gameID = other.gameID;
			description = other.description;
			flags = other.flags;
			maxPlayers = other.maxPlayers;
			turnTime = other.turnTime;
			gameTime = other.gameTime;
		}

		public Calvabex.GemRush.GameMode Mode() {
			return (flags & GameFlags.Crisis) != 0 ? Calvabex.GemRush.GameMode.Crisis : Calvabex.GemRush.GameMode.Rush;
		}
	}
}
