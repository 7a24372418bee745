/*
 * Identifies an achievement profile by name and by optional account and Steam IDs.
 */
namespace Calvabex {
	public interface IAchProfile {
		string Name { get; }
		long? AccountID { get; }
		ulong? SteamID { get; }
	}
}
