/*
 * Carries the fields for making a receiver, without id, owner or creation time.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class ReceiverCreationRequest {
	public Receiver.Style  style;
	public string          address; 
	public Receiver.Flags  flags;
	public string          nickname;

	public ReceiverCreationRequest() {}
		
	}
}
