/*
 * Adds a payload to a response; by default it reports success, while Fail sends default data and
 * GeneralError.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class Response<T> : Response  {
	  public T data;

	public Response(T data, string message = "", RespCode code = RespCode.Success) { this.data = data; this.message = message; this.code = code; }

	public static Response<T> Fail(string message, RespCode code = RespCode.GeneralError) {
		return new Response<T>(default(T), message, code);
	}

	}
}
