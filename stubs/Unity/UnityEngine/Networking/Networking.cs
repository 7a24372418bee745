// Stand-in for UnityEngine.Networking (Unity engine): imported by NetworkManager, which uses the legacy WWW
// instead; it only declares the namespace.
namespace UnityEngine.Networking {
	public static class UnityWebRequestStandIn { }
}
