using System;
using System.Collections;
using System.Collections.Generic;

namespace Calvabex.GemRush {
	/// <summary>
	/// The rooms on the board by cell; an empty cell holds null. Routing results are kept in the
	/// rooms themselves (distFromPlayer, cameFrom).
	/// </summary>
	public class Map : IEnumerable<KeyValuePair<Loc, IRoom>> {
		readonly Dictionary<Loc, IRoom> rooms = new Dictionary<Loc, IRoom>();

		/// <summary>
		/// Raised for every cell set, also when a room is removed (the room is then null).
		/// </summary>
		public event Action<Loc, IRoom> OnRoomAdded;

		public IRoom this[Loc loc] {
			get {
				IRoom room;
				rooms.TryGetValue(loc, out room);
				return room;
			}
			set {
				if (value == null) rooms.Remove(loc);
				else rooms[loc] = value;
				OnRoomAdded?.Invoke(loc, value);
			}
		}

		public IEnumerator<KeyValuePair<Loc, IRoom>> GetEnumerator() => rooms.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Every cell entered when leaving from through side dir: the tunnel cells passed (facing
		/// the side they are left by), then the first cell that is empty or a room (facing the
		/// direction it is entered in). A loop of tunnels ends on a tunnel cell.
		/// </summary>
		public IEnumerable<LocAndFacing> TraceRoute(Loc from, Direction dir) {
			LocAndFacing at = new LocAndFacing(from, dir);
			// Each tunnel can be entered from at most four sides, so a longer trace is a loop.
			for (int steps = 0; steps <= 4 * rooms.Count; steps++) {
				at.Step(1);
				IRoom room = this[at.loc];
				if (room == null || room.Tile.tunnel == Tunnel.None) {
					yield return at;
					yield break;
				}
				at.facing = room.TunnelExit(at.facing.Invert());
				yield return at;
			}
		}

		/// <summary>
		/// The cell reached by leaving from through side dir, following tunnels, and the direction
		/// it is entered in. With needDoors, from must have a door on that side and a room reached
		/// must have a door facing back; otherwise null. An empty cell is returned as it is.
		/// </summary>
		public LocAndFacing? GoThrough(Loc from, Direction dir, bool needDoors = true) {
			if (needDoors) {
				IRoom start = this[from];
				if (start == null || start.GetDoor(dir) == null) return null;
			}
			LocAndFacing end = new LocAndFacing(from, dir);
			foreach (LocAndFacing step in TraceRoute(from, dir)) end = step;
			IRoom room = this[end.loc];
			if (room == null) return end;
			if (room.Tile.tunnel != Tunnel.None) return null;
			if (needDoors && room.GetDoor(end.facing.Invert()) == null) return null;
			return end;
		}

		public Loc? GoFrom(Loc from, Direction dir) {
			return GoThrough(from, dir)?.loc;
		}

		/// <summary>
		/// True if the room found on side dir of loc (through tunnels) has a door leading into loc.
		/// </summary>
		public bool HasEntranceFrom(Loc loc, Direction dir) {
			LocAndFacing? there = GoThrough(loc, dir, false);
			if (there == null) return false;
			IRoom room = this[there.Value.loc];
			return room != null && room.GetDoor(there.Value.facing.Invert()) != null;
		}

		public bool HasAnyEntrance(Loc loc) {
			foreach (Direction dir in EnumUtil.GetValues<Direction>()) {
				if (HasEntranceFrom(loc, dir)) return true;
			}
			return false;
		}

		/// <summary>
		/// Sets every room's distFromPlayer (links taken from start, -1 if unreachable) and
		/// cameFrom. A link joins rooms through matching doors (and tunnels), any two mine carts,
		/// and a move-cost portal to every room.
		/// </summary>
		public void CalculateDistancesFrom(Loc start) {
			foreach (IRoom room in rooms.Values) {
				room.distFromPlayer = -1;
				room.cameFrom = null;
			}
			IRoom first = this[start];
			if (first == null) return;
			first.distFromPlayer = 0;
			Queue<Loc> queue = new Queue<Loc>();
			queue.Enqueue(start);
			while (queue.Count > 0) {
				Loc at = queue.Dequeue();
				IRoom room = this[at];
				foreach (Loc next in LinksFrom(at, room)) {
					IRoom nextRoom = this[next];
					if (nextRoom.distFromPlayer >= 0) continue;
					nextRoom.distFromPlayer = room.distFromPlayer + 1;
					nextRoom.cameFrom = at;
					queue.Enqueue(next);
				}
			}
		}

		IEnumerable<Loc> LinksFrom(Loc at, IRoom room) {
			foreach (Direction dir in EnumUtil.GetValues<Direction>()) {
				LocAndFacing? there = GoThrough(at, dir);
				if (there != null && this[there.Value.loc] != null) yield return there.Value.loc;
			}
			bool mineCart = room.IsMineCart();
			bool portal = room.IsPortal();
			if (mineCart || portal) {
				foreach (KeyValuePair<Loc, IRoom> kvp in rooms) {
					if (kvp.Value.Tile.tunnel != Tunnel.None) continue;
					if (portal || kvp.Value.IsMineCart()) yield return kvp.Key;
				}
			}
		}

		/// <summary>
		/// Every empty cell that a room has a door into (through tunnels).
		/// </summary>
		public IEnumerable<Loc> AllBuildSites() {
			List<Loc> sites = new List<Loc>();
			foreach (KeyValuePair<Loc, IRoom> kvp in rooms) {
				if (kvp.Value.Tile.tunnel != Tunnel.None) continue;
				foreach (Direction dir in EnumUtil.GetValues<Direction>()) {
					LocAndFacing? there = GoThrough(kvp.Key, dir);
					if (there != null && this[there.Value.loc] == null && !sites.Contains(there.Value.loc)) {
						sites.Add(there.Value.loc);
					}
				}
			}
			return sites;
		}
	}
}
