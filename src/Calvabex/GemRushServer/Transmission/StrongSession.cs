/*
 * Adds a password to a session token, and StrongSessionAnd also adds data; both derive from
 * SessionAnd and fit wherever it is expected.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class StrongSession : SessionAnd {
	  public string password;

	public StrongSession(SessionToken token, string password) : base() {
		this.token = token;
		this.password = password;
	}
	}

	[System.Serializable]
	public class StrongSessionAnd<T> : StrongSession {
	  public T data;

	public StrongSessionAnd(SessionToken token, string password, T data) : base(token, password) {
		this.data = data;
	}
	}
}
