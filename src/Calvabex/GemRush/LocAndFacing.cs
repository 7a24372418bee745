namespace Calvabex.GemRush {
	/// <summary>
	/// A cell and the direction of travel.
	/// </summary>
	public struct LocAndFacing {
		public Loc loc;
		public Direction facing;

		public LocAndFacing(Loc loc, Direction facing) {
			this.loc = loc;
			this.facing = facing;
		}

		/// <summary>
		/// Moves n cells in the facing direction.
		/// </summary>
		public void Step(int n) {
			switch (facing) {
				case Direction.North: loc.y += n; break;
				case Direction.South: loc.y -= n; break;
				case Direction.East: loc.x += n; break;
				case Direction.West: loc.x -= n; break;
			}
		}
	}
}
