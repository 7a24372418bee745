/*
 * Pairs a session token with request data; the non-generic base carries only the token.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class SessionAnd {
	  public SessionToken token;

	public SessionAnd() {}

	}

	[System.Serializable]
	public class SessionAnd<T> : SessionAnd {
	  public T data;

	public SessionAnd(SessionToken token, T data) {
		this.token = token;
		this.data = data;
	}
	}
}
