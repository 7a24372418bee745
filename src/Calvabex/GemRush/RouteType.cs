namespace Calvabex.GemRush {
	/// <summary>
	/// Indexes the routing marker arrays.
	/// </summary>
	public enum RouteType {
		Walk = 0,
		MineCart,
		Portal,
		WarpStone,
	}
}
