// Stand-in for SteamWatcher, the game's wrapper of the Steam client (a sign-in service), on a machine with no
// Steam client: the auth ticket never becomes ready, so Steam login keeps waiting.
using UnityEngine;

namespace Calvabex {
	public class SteamWatcher : MonoBehaviour {
		public static SteamWatcher one;

		public bool authTicketReady { get; private set; }

		public SteamWatcher() { one = this; }

		public string LoginAuthTicketData() { return null; }
		public string PersonaName() { return null; }
		public ulong SteamID() { return 0; }
	}
}
