/*
 * A room placed from a tile at a rotation. The constructor rotates each tile door into an array
 * indexed by direction. Tunnel exits are worked out in the tile's unrotated frame and then turned
 * back.
 */
using System;
using System.Collections.Generic;

namespace Calvabex.GemRush {
	public class Room : BaseRoom {
		public Room(RoomTile tile, int rotation = 0) {
			_tile = tile;
			tileRotation = rotation;

			int dirCount = EnumUtil.CountValues<Direction>();
			// One slot per direction; slots with no door stay null, and GetDoor returns that null.
			doors = new Door[dirCount];
			foreach (Door door in tile.doors) {
				int doorDir = (int)Directions.RotateBy(door.direction, rotation);
				doors[doorDir] = new Door(door.cost, door.points, (Direction)doorDir);
			}
		}

		public Room(Room toCopy) {
			_tile = toCopy.Tile;
			// Shares the same doors array and Door objects with the copied room.
			doors = toCopy.doors;
			tileRotation = toCopy.tileRotation;
		}

		RoomTile _tile;
		Door[] doors;

		public override RoomTile Tile => _tile;
		public override string Name => Tile.name;
		public override IEnumerable<Door> Doors => doors;

		public override Door GetDoor(Direction leadingDirection) => doors[(int)leadingDirection];

		public override Direction TunnelExit(Direction entryDirection) {
			switch (_tile.tunnel) {
				case Tunnel.None:
					throw new Exception("Not a tunnel");
				case Tunnel.Overpass:
					return entryDirection.Reverse();
				case Tunnel.Turn: {
					// Undo the rotation so the fixed turn mapping applies in the tile's own frame,
					// where North maps to West and South to East, then rotate the result back.
					Direction result = entryDirection.RotateBy(-tileRotation);
					switch (result) {
						case Direction.North: result = Direction.West; break;
						case Direction.West: result = Direction.North; break;
						case Direction.South: result = Direction.East; break;
						case Direction.East: result = Direction.South; break;
						default: throw new NotImplementedException("Unrecognized direction: " + result);
					}
					return result.RotateBy(tileRotation);
				}
				default:
					throw new NotImplementedException("Unrecognized tunnel type: " + _tile.tunnel);
			}
		}
	}
}
