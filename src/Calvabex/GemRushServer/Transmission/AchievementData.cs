/*
 * Carries a user's achievement data as text, plus its modified time as a string, keyed by user id.
 */
using System;

namespace Calvabex.GemRushServer.Transmission {
	
	[Serializable]
	public class AchievementData {
		public long userID;
		public string data;
		public string modifiedTimeStr;

		public AchievementData() {}
		public AchievementData(long userID, string data = null, string timeStr = null) {
			this.userID = userID;
			this.data = data;
			this.modifiedTimeStr = timeStr;
		}
	}
}
