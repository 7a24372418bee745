/*
 * Converts a compass Direction to a unit Vector2 with North as +y and East as +x; any other value
 * gives the zero vector.
 */
using UnityEngine;

namespace Calvabex.GemRush {
	public static class GemRushUnityExtensions {
		public static Vector2 ToVector(this Direction dir) {
			switch (dir) {
			case Direction.North:	return new Vector2( 0,  1);
			case Direction.South:	return new Vector2( 0, -1);
			case Direction.East:	return new Vector2( 1,  0);
			case Direction.West:	return new Vector2(-1,  0);
			default:				return Vector2.zero;
			}
		}
	}
}
