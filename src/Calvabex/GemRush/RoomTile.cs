/*
 * Serializable tile definition: identity, text, unrotated doors, an optional ability with its
 * action cost, and a tunnel kind.
 */
using System;
using System.Collections.Generic;

namespace Calvabex.GemRush {
	[Serializable]
	public class RoomTile {
		public int id;
		public string name;
		public string description;
		public List<Door> doors;
		public ActionCost abilityCost;
		public Subsequence ability;
		public Tunnel tunnel;

		public RoomTile(string name, int id) {
			this.name = name;
			doors = new List<Door>();
			this.id = id;
		}
		public RoomTile(string name, IEnumerable<Door> doors, int id) {
			this.name = name;
			// Copies the given doors into a new list, but the Door objects themselves are shared.
			this.doors = new List<Door>(doors);
			this.id = id;
		}

		public int backgroundId => id;
		public int writingId => id;
	}
}
