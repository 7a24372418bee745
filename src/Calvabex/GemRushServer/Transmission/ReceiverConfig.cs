/*
 * Carries the editable settings of a receiver, picked by its id.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class ReceiverConfig {
	public long            id;
	public Receiver.Flags  flags;
	public string          nickname;

	public ReceiverConfig() {}
	}
}
