/*
 * Holds a login outcome: session token, user id, display name and login types. The two factories
 * answer a name check by setting userID to a negative sentinel, NameExistsID or NameAvailableID,
 * with no token and the checked name in displayName.
 */
namespace Calvabex.GemRushServer.Transmission {
	using UnityEngine;
	using System;
	
	[Serializable]
	public class LoginResult {

	  public const long NameExistsID = -1;
	  public const long NameAvailableID = -2;

	  public SessionToken token;
	  public long userID;
	  public string displayName;

	  public LoginTypes loginTypes;

	public LoginResult() {}
	public LoginResult(SessionToken token, long userID = default(long), string displayName = "") {
		this.token = token;
		this.userID = userID;
		this.displayName = displayName;
	}

	public static LoginResult NameExists(string name) {
		var login = new LoginResult();
		login.displayName = name;
		login.userID = NameExistsID;
		return login;
	}
	public static LoginResult NameAvailable(string name) {
		var login = new LoginResult();
		login.displayName = name;
		login.userID = NameAvailableID;
		return login;
	}

	}
}
