/*
 * Price of a room ability: Action ends the turn, Move spends a movement.
 */
namespace Calvabex.GemRush {
	public enum ActionCost {
		Action = 0,
		Move,
		Free,
	}
}
