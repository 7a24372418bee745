/*
 * Holds a profile's identity: a name plus optional account and Steam IDs, all settable and all
 * null by default.
 */
namespace Calvabex {
    public class AchProfile : IAchProfile {
        public AchProfile(string name = null, long? accountID = null, ulong? steamID = null) {
            Name = name;
            AccountID = accountID;
            SteamID = steamID;
        }

        public string Name { get; set; }

        public long? AccountID { get; set; }

        public ulong? SteamID { get; set; }
    }
}
