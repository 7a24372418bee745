using System.Collections.Generic;

namespace Calvabex.GemRush {
	public interface IRoom {
		/// <summary>
		/// Set by Map.CalculateDistancesFrom: 0 at the start, negative if unreachable.
		/// </summary>
		int distFromPlayer { get; set; }
		/// <summary>
		/// The previous room on the shortest path; null at the start or when unreachable.
		/// </summary>
		Loc? cameFrom { get; set; }
		int tileRotation { get; }
		RoomTile Tile { get; }
		string Name { get; }
		IEnumerable<Door> Doors { get; }
		/// <summary>
		/// The door on that side of the board, or null.
		/// </summary>
		Door GetDoor(Direction leadingDirection);
		Direction TunnelExit(Direction entryDirection);
	}
}
