/*
 * Carries one login-related request to the server, its kind set by requestType. Static factories
 * build each kind with just the fields it needs: Check sends only a login name, Pass adds the
 * password, CreateWithPass adds display name and email, and Steam sends a ticket and display name
 * with no login name. Refresh turns an earlier request into a plain Login, and the length and
 * email checks can be run before sending.
 */
namespace Calvabex.GemRushServer.Transmission {
	using System;
	
	[System.Serializable]
	public class LoginRequest {

	  public enum RequestType {
	    CheckAvailability,
	    Login,
	    Create,
	    CreateOrLogin,
	  }

	  public RequestType requestType;

	  public int apiVer;

	  public string displayname;
	  public string loginname;
	  public string password;
	  public string email;

	  public string steamTicket;

	/// <summary>
	/// Both bounds are inclusive: a name of 2 or 32 characters passes, and one of 1 or 33 fails.
	/// </summary>
	public const int minNameLength = 2;
	public const int maxNameLength = 32;

	public LoginRequest() {}
	public LoginRequest(LoginRequest toCopy) {
		requestType   = toCopy.requestType;
		apiVer        = toCopy.apiVer;
		displayname   = toCopy.displayname;
		loginname     = toCopy.loginname;
		password      = toCopy.password;
		email         = toCopy.email;
		steamTicket   = toCopy.steamTicket;
	}

	/// <summary>
	/// loginname must not be null. displayname is checked only when non-empty, so the empty default
	/// from CreateWithPass passes.
	/// </summary>
	public bool MeetsNameLengthRequirements() {
		if(loginname.Length < minNameLength || loginname.Length > maxNameLength)
			return false;
				if(displayname != null && displayname.Length > 0) {
					if(displayname.Length < minNameLength || displayname.Length > maxNameLength)
						return false;
				}
		return true;
	}

	public static bool LegalLoginName(string name) {
		if(name.Length < minNameLength || name.Length > maxNameLength)
			return false;
		return true;
	}
	public static bool LegalDisplayName(string name) {
		if(name.Length < minNameLength || name.Length > maxNameLength)
			return false;
		return true;
	}
	/// <summary>
	/// Only checks for an @, so "a@" passes.
	/// </summary>
	public static bool LegalEmail(string email) {
		if(!email.Contains("@"))
			return false;
		return true;
	}

	public static LoginRequest Check(string loginname) {
		var r = new LoginRequest();
		r.requestType = RequestType.CheckAvailability;
		r.loginname = loginname;
		return r;
	}
	public static LoginRequest Pass(string loginname, string password) {
		var r = new LoginRequest();
		r.requestType = RequestType.Login;
		r.loginname = loginname;
		r.password = password;
		return r;
	}
	public static LoginRequest CreateWithPass(string loginname, string password, string displayname = "", string email = "") {
		var r = new LoginRequest();
		r.requestType = RequestType.Create;
		r.loginname = loginname;
		r.password = password;
		r.displayname = displayname;
		r.email = email;
		return r;
	}
	
	public static LoginRequest Steam(string ticket, string displayname) {
		var r = new LoginRequest();
		r.requestType = RequestType.CreateOrLogin;
		r.displayname = displayname;
		r.steamTicket = ticket;
		return r;
	}

	/// <summary>
	/// Keeps apiVer and the credentials, steamTicket included, but drops displayname and email, and
	/// always sets requestType to Login.
	/// </summary>
	public static LoginRequest Refresh(LoginRequest prevRequest) {
		var newRequest          = new LoginRequest();
		newRequest.requestType  = RequestType.Login;
		newRequest.apiVer       = prevRequest.apiVer;
		newRequest.loginname    = prevRequest.loginname;
		newRequest.password     = prevRequest.password;
		newRequest.steamTicket  = prevRequest.steamTicket;
		return newRequest;
	}
		
	}
}
