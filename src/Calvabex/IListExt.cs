/*
 * Random helpers for lists, driven by an IRand: an in-place Fisher-Yates shuffle of one range, and
 * removal of one random element.
 */
using System.Collections.Generic;

namespace Calvabex {
	public static class IListExt {
		/// <summary>
		/// Shuffles the elements from start_inclusive up to end_exclusive (-1: to the end).
		/// </summary>
		public static void Shuffle<T>(this IList<T> list, IRand rand, int start_inclusive = 0, int end_exclusive = -1) {
			if (end_exclusive < 0) end_exclusive = list.Count;
			for (int i = end_exclusive - 1; i > start_inclusive; i--) {
				// j runs from start_inclusive up to i itself, so an element may stay where it is.
				int j = rand.RandInt(start_inclusive, i + 1);
				T temp = list[i];
				list[i] = list[j];
				list[j] = temp;
			}
		}

		public static T RemoveRandom<T>(this IList<T> list, IRand rand) {
			int index = rand.RandInt(list.Count);
			T item = list[index];
			list.RemoveAt(index);
			return item;
		}
	}
}
