/*
 * Carries the email address for which a password reset is asked.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class PassResetRequest {
	  public string email;

	public PassResetRequest() {}
	public PassResetRequest(string email) {
		this.email = email;
	}
		
	}
}
