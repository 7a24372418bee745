// Stand-in for the game's server: the online games (api/gemrush), kept in memory.
using System.Collections.Generic;
using System.Linq;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRushServer {
	public partial class StandInServer {
		readonly List<NetGame> games = new List<NetGame>();

		string Games(string method, string[] seg, string body) {
			throw new Refusal("Unknown request: " + method + " gemrush/" + string.Join("/", seg.Skip(2)));
		}

		void RenameSeats(Account acc) {
			foreach (var seat in games.SelectMany(g => g.players).Where(p => p.userID == acc.id)) seat.name = acc.displayName;
		}

		/// <summary>
		/// A deleted account keeps its seats, under NetPlayer.deletedUserID.
		/// </summary>
		void AnonymiseSeats(Account acc) {
			foreach (var seat in games.SelectMany(g => g.players).Where(p => p.userID == acc.id)) seat.userID = NetPlayer.deletedUserID;
		}

		/// <summary>
		/// Removes the games in which acc is the only human, and answers how many.
		/// </summary>
		int DeleteGames(Account acc) {
			return games.RemoveAll(g => g.players.Any(p => p.userID == acc.id) && g.players.All(p => p.userID == acc.id || p.userID < 0));
		}
	}
}
