/*
 * Asks for changes since a previous timestamp; a DateTime is stored in round-trip "o" format.
 */
namespace Calvabex.GemRushServer.Transmission {
	using System;

	[Serializable]
	public class UpdateRequest {
	  
	  public string prevTimestamp;
	
	public UpdateRequest() {}
	  public UpdateRequest(string timestamp) {
		prevTimestamp = timestamp;
	  }
	  public UpdateRequest(DateTime t) {
		prevTimestamp = t.ToString("o");
	  }
	}
}
