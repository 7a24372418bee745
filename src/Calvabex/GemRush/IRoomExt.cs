/*
 * Classifies a room by its tile's ability draw type; a tile without an ability is neither kind,
 * and a portal also needs the ability to cost a move.
 */
namespace Calvabex.GemRush {
	public static class IRoomExt {
		public static bool IsMineCart(this IRoom room) => room.Tile.ability != null && room.Tile.ability.drawType == SubseqType.MineCart;
		public static bool IsPortal(this IRoom room) => room.Tile.ability != null && room.Tile.ability.drawType == SubseqType.Portal && room.Tile.abilityCost == ActionCost.Move;
	}
}
