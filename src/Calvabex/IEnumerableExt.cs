using System.Collections.Generic;
using System.Linq;

namespace Calvabex {
	public static class IEnumerableExt {
		public static IEnumerable<T> Yield<T>(this T item) {
			yield return item;
		}

		/// <summary>
		/// Up to count distinct elements at random; fewer when the source is shorter.
		/// </summary>
		public static T[] SelectRandom<T>(this IEnumerable<T> source, IRand rand, int count = 1) {
			List<T> pool = new List<T>(source);
			if (count > pool.Count) count = pool.Count;
			T[] result = new T[count < 0 ? 0 : count];
			for (int i = 0; i < result.Length; i++) {
				result[i] = pool.RemoveRandom(rand);
			}
			return result;
		}

		/// <summary>
		/// Every choice of length elements, each keeping the source order.
		/// </summary>
		public static IEnumerable<IEnumerable<T>> SubsequencesOfLength<T>(this IEnumerable<T> source, int length) {
			T[] items = source.ToArray();
			int[] picks = new int[length];
			for (int i = 0; i < length; i++) picks[i] = i;
			if (length > items.Length) yield break;
			while (true) {
				yield return picks.Select(p => items[p]).ToArray();
				// Advance the rightmost pick that can still move, and reset the ones after it.
				int k = length - 1;
				while (k >= 0 && picks[k] == items.Length - length + k) k--;
				if (k < 0) yield break;
				picks[k]++;
				for (int i = k + 1; i < length; i++) picks[i] = picks[i - 1] + 1;
			}
		}
	}
}
