// Stand-in for UnityEngine.SceneManagement (Unity engine): imported by the scripts but unused; scenes do not
// exist here, so it only declares the namespace.
namespace UnityEngine.SceneManagement {
	public static class SceneManager { }
}
