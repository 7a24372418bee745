namespace Calvabex.GemRushServer.Transmission {
	using System;

	/// <summary>
	/// One line of a game's chat. Equal by value, so a chat list received again compares equal to
	/// the one already shown.
	/// </summary>
	[Serializable]
	public class Chat {
		public enum Style {
			Text,
		}

		public string content;
		public Style style;
		public long playerID;
		/// <summary>
		/// Above 1, the line is an order chat and shows the seat's colour instead of the name.
		/// </summary>
		public int pastOrders;

		public Chat() {}
		public Chat(string content, Style style) {
			this.content = content;
			this.style = style;
		}

		public override bool Equals(object obj) {
			var other = obj as Chat;
			return other != null && content == other.content && style == other.style && playerID == other.playerID && pastOrders == other.pastOrders;
		}

		public override int GetHashCode() {
			return HashCode.Combine(content, style, playerID, pastOrders);
		}

		public static bool operator ==(Chat a, Chat b) {
			return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && a.Equals(b));
		}
		public static bool operator !=(Chat a, Chat b) {
			return !(a == b);
		}
	}
}
