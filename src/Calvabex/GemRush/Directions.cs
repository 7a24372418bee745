/*
 * Direction extensions that turn a value around the cycle of enum members with modular arithmetic
 * over the counted member total.
 */
namespace Calvabex.GemRush {
	public static class Directions {
		public static readonly int directionCount = EnumUtil.CountValues<Direction>();

		public static Direction Invert(this Direction d) {
			return (Direction)(((int)d + directionCount/2) % directionCount);
		}

		public static Direction RotateBy(this Direction d, int rotation) {
			int val = (int)d + rotation;
			// Correct for negative rotation
			if (val < 0) {
				// Adding count times (1 - val) makes val non-negative before the modulo; with four
				// directions, -1 becomes 7, which gives 3.
				val += directionCount * (1 - val);
			}
			return (Direction)(val % directionCount);
		}

		public static Direction Reverse(this Direction d) {
			return d.RotateBy(2);
		}
	}
}
