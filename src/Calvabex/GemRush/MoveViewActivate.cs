using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {
	public class MoveViewActivate : MovementPointView {
		public Image[] pointImages;
		public GameObject[] pointObjects;		// Display container in case the grid layout is complicated
		public Color unusedColor = Color.white;
		public Color usedColor = new Color(1, 1, 1, 0);
		public float pulseTime = 1.5f;
		
		protected override void ShowMoves(GameState gs) {
			// Extra points beyond the available images are dropped after a warning, so the loops
			// below never overrun the arrays.
			if (maxMoves > pointImages.Length) {
				Debug.LogWarning(string.Format("Need to display {0} movement points but only have {1}", maxMoves, pointImages.Length), gameObject);
				maxMoves = pointImages.Length;
			}
			// pointObjects must be at least as long as pointImages.
			for (int i = maxMoves; i < pointImages.Length; i++) {
				pointObjects[i].SetActive(false);
			}
			for (int i = 0; i < maxMoves; i++) {
				pointObjects[i].SetActive(true);
				if (i < movesUsed) {
					pointImages[i].color = usedColor;
				} else if (i < movesUsed + movesMaybe) {
					continue;	// Leave this one to pulse on its own
				} else {
					pointImages[i].color = unusedColor;
				}
			}
		}
		
		// ShowMoves leaves the tentative points alone, so they are colored
		//   here while there are any.
		protected virtual void Update() {
			if (movesMaybe <= 0) return;
			// f runs 0 to 1 and back to 0 over each pulseTime, e.g. with 1.5 s it peaks at 0.75 s.
			float f = 2*(Time.time % pulseTime)/pulseTime;
			if (f > 1) f = 2 - f;
			Color c = f*usedColor + (1-f)*unusedColor;
			// Tentative points are clamped to the image count because movesUsed plus movesMaybe
			// can exceed it.
			int end = Mathf.Min(movesUsed + movesMaybe, pointImages.Length);
			for (int i = movesUsed; i < end; i++) {
				pointImages[i].color = c;
			}
		}
	}
}
