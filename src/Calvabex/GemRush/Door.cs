/*
 * Serializable door record holding a gem cost, a point value and the side of the room it opens
 * toward.
 */
using System;

namespace Calvabex.GemRush {
	[Serializable]
	public class Door {
		public GemGroup cost;
		public int points;
		public Direction direction;
		public Door(GemGroup cost, int points, Direction direction) {
			this.cost = cost;
			this.points = points;
			this.direction = direction;
		}
	}
}
