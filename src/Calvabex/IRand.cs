/*
 * Source of random ints and floats, where each upper bound is exclusive.
 */
namespace Calvabex {
	public interface IRand {
		int RandInt(int max_exclusive);
		int RandInt(int min_inclusive, int max_exclusive);
		float RandFloat();
		float RandFloat(float min_inclusive, float max_exclusive);
	}
}
