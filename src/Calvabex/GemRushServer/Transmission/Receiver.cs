/*
 * Describes a user's notification target: style, address, nickname and blocking flags, with its
 * creation time mirrored in a round-trip string for serialization.
 */
namespace Calvabex.GemRushServer.Transmission {
	using System;
	
	[System.Serializable]
	public class Receiver {

		public enum Style {
			Undefined,
			Firebase,
		}
		public enum Flags {
			None = 0,
			BlockTurnNotifications	= 1 << 0,

			/// <summary>
			/// int.MaxValue sets every bit but the sign, so it includes BlockTurnNotifications.
			/// </summary>
			BlockAll				= int.MaxValue,
		}

	public long    id;
	public long       userID;
	public Style      style;
	public string     address;
	public Flags      flags;
	public string     nickname;

	[NonSerialized] 
	public DateTime   createdTime;

	public string     createdTimeStr;

	public Receiver() {}

	public void CopyDatesToStrings() {
		createdTimeStr = createdTime.ToString("o");
	}

	public void CopyStringsToDates() {
		DateTime.TryParse(createdTimeStr, out createdTime);
	}

	}
}
