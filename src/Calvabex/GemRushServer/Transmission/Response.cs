/*
 * Carries a server reply's message and code; IsSuccess is true only for RespCode.Success.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class Response {

	  public string message;
	  public RespCode code;

	public Response() {}

    public bool IsSuccess() {
      return code == RespCode.Success;
    }

	}
}
