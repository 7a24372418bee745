namespace Calvabex {
	/// <summary>
	/// IRand over a System.Random, usable off the main thread (one instance per thread).
	/// </summary>
	public class SysIRand : IRand {
		readonly System.Random random;

		public SysIRand(System.Random random) {
			this.random = random;
		}

		public int RandInt(int max_exclusive) {
			return max_exclusive <= 0 ? 0 : random.Next(max_exclusive);
		}

		public int RandInt(int min_inclusive, int max_exclusive) {
			return max_exclusive <= min_inclusive ? min_inclusive : random.Next(min_inclusive, max_exclusive);
		}

		public float RandFloat() {
			return (float)random.NextDouble();
		}

		public float RandFloat(float min_inclusive, float max_exclusive) {
			return min_inclusive + (max_exclusive - min_inclusive) * RandFloat();
		}
	}
}
