// Stand-in for UnityEngine.Random (Unity engine): Range(int, int) excludes the maximum, Range(float, float)
// includes it; InitState seeds it.
namespace UnityEngine {
	public static class Random {
		static System.Random rng = new System.Random();

		public static void InitState(int seed) { rng = new System.Random(seed); }
		public static int Range(int minInclusive, int maxExclusive) {
			return maxExclusive <= minInclusive ? minInclusive : rng.Next(minInclusive, maxExclusive);
		}
		public static float Range(float minInclusive, float maxInclusive) {
			return minInclusive + (float)(rng.Next(0, (1 << 24) + 1) / (double)(1 << 24)) * (maxInclusive - minInclusive);
		}
		public static float value { get { return Range(0f, 1f); } }
	}
}
