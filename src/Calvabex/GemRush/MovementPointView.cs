using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {
	/// <summary>
	/// Base view counts used, tentative and maximum moves. Subclasses draw them in ShowMoves.
	/// </summary>
	public class MovementPointView : MonoBehaviour {
		public GameObject negative;	// To be shown when too many points are in use
		// Like remaining moves, these are derived from GameState
		protected int movesUsed;
		protected int movesMaybe;
		protected int maxMoves = 3;
		
		public MovementPointView() { }
	
		public virtual void UpdateFromGameState(GameState gs = null) {
			if (gs == null) {
				gs = GameView.one.gameState;
			}
			CountMoves(gs);
			ShowMoves(gs);
			ShowNegative(gs);
		}
		
		protected virtual void CountMoves(GameState gs) {
			// Three moves per turn, doubled to six with Caffeination.
			maxMoves = 3;
			if (gs.CurrentPlayer.HasSkill(Skill.Caffeination)) {
				maxMoves += 3;
			}
			// For example, a max of 6 with 2 remaining gives 4 used.
			movesUsed = maxMoves - gs.movesRemaining;
			if (gs.TentativeRoom == null) {
				movesMaybe = 0;
			} else {
				movesMaybe = gs.TentativeRoom.distFromPlayer;
				// In the Build phase the distance is increased by one for the
				//   extra move that will be consumed, and no moves are shown
				//   while not yet on the board (Enter)
				if (gs.Phase == TurnPhase.Build) movesMaybe++;
				if (gs.Phase == TurnPhase.Enter) movesMaybe = 0;
			}
		}

		// Only implemented in subclasses:
		protected virtual void ShowMoves(GameState gs) { }
		
		protected virtual void ShowNegative(GameState gs) {
			if (negative != null) {
				// Flags overspending: a tentative path longer than the remaining moves, or a
				// negative distance.
				negative.SetActive((movesMaybe > gs.movesRemaining) || (gs.TentativeRoom != null && gs.TentativeRoom.distFromPlayer < 0));
			}
		}
	}
}
