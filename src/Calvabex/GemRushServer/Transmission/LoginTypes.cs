namespace Calvabex.GemRushServer.Transmission {

	/// <summary>
	/// The ways an account can sign in, as LoginResult.loginTypes reports them.
	/// </summary>
	[System.Flags]
	public enum LoginTypes {
		None = 0,
		Password = 1 << 0,
		SteamID = 1 << 1,
	}
}
