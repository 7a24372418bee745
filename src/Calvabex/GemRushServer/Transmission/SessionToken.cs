/*
 * Identifies a session by a single long key.
 */
namespace Calvabex.GemRushServer.Transmission {
	using System;
	
	[Serializable]
	public class SessionToken {
	  public long key;

	public SessionToken() {}
	}
}
