namespace Calvabex.GemRushServer.Transmission {

	/// <summary>
	/// Travels as an int in Response.code; a reply without a code reads as Success. OfflineError
	/// and OfflineDataError are only made up on the client, for requests that never left it.
	/// </summary>
	public enum RespCode {
		Success = 0,
		GeneralError = 1,
		NotLoggedIn = 2,
		UpdateRequired = 3,
		OfflineError = 4,
		OfflineDataError = 5,
	}
}
