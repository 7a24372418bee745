/*
 * Reports whether a turn phase works with the hand: only Discard and Build do.
 */
using Calvabex.GemRush;

namespace Calvabex.GemRush {
	public static class TurnPhaseExtensions {
	  public static bool UsesHand(this TurnPhase phase) {
	    switch (phase) {
	      case TurnPhase.Discard:
	      case TurnPhase.Build:
	        return true;
	      default:
	        return false;
	    }
	  }
	}
}
