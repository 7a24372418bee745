/*
 * Abstract base for rooms that leaves the tile, name, doors, door lookup and tunnel exits to
 * subclasses, and stores a distance, an optional origin location and a rotation that only
 * subclasses set.
 */
using System.Collections.Generic;

namespace Calvabex.GemRush {
	public abstract class BaseRoom : IRoom {
		public virtual int distFromPlayer { get; set; }
		public virtual Loc? cameFrom { get; set; }
		public virtual int tileRotation { get; protected set; }
		public abstract RoomTile Tile { get; }
		public abstract string Name { get; }
		public abstract IEnumerable<Door> Doors { get; }
		public abstract Door GetDoor(Direction leadingDirection);
		public abstract Direction TunnelExit(Direction entryDirection);
		protected BaseRoom() {}
	}
}
