namespace Calvabex.GemRush {
	/// <summary>
	/// Normal is the same value as None: a tile that is not a tunnel.
	/// </summary>
	public enum Tunnel {
		None = 0,
		Normal = None,
		Overpass,
		Turn,
	}
}
