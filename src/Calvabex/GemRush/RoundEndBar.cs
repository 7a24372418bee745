/*
 * Toggles an optional final-round overlay on the round-end bar; DisplayLastRound(false) falls back
 * to DisplayNormal, and with no overlay both do nothing.
 */
using UnityEngine;

namespace Calvabex.GemRush {
	public class RoundEndBar : MonoBehaviour {
		public GameObject finalRoundOverlay;

		public void DisplayNormal() {
			if (finalRoundOverlay != null) {
				finalRoundOverlay.SetActive(false);
			}
		}
		
		public void DisplayLastRound(bool lastRound = true) {
			if (!lastRound) {
				DisplayNormal();
				return;
			}
			if (finalRoundOverlay != null) {
				finalRoundOverlay.SetActive(true);
			}	
		}
	}
}
