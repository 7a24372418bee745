/*
 * Pairs a user ID with a game ID, both stored as long values.
 */
using UnityEngine;

namespace Calvabex.GemRush
{
	public class UserAndGame
	{
		public long userID;
		public long gameID;

		public UserAndGame( long userID, long gameID )
		{
			this.userID = userID;
			this.gameID = gameID;
		}
	}
}
