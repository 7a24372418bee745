using System;

namespace Calvabex.GemRush {
	/// <summary>
	/// A cell of the map: +x is East, +y is North.
	/// </summary>
	[Serializable]
	public struct Loc {
		public int x;
		public int y;

		public static readonly Loc Zero = new Loc(0, 0);

		public Loc(int x, int y) {
			this.x = x;
			this.y = y;
		}

		public static bool operator ==(Loc a, Loc b) => a.x == b.x && a.y == b.y;
		public static bool operator !=(Loc a, Loc b) => !(a == b);
		public override bool Equals(object obj) => obj is Loc other && this == other;
		public override int GetHashCode() => x * 7919 + y;
		public override string ToString() => "(" + x + ", " + y + ")";
	}
}
