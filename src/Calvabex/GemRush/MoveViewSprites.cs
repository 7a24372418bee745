/*
 * Draws movement points as sprite art in the current player's gem colour: a solid front image for
 * points certainly left and a pulsing fade image that also includes points a tentative move would
 * use.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {
	public class MoveViewSprites : MovementPointView {
		public Image backImage;
		public Image frontImage;
		public Image fadeImage;
		
		public Sprite backSprite3;
		public Sprite backSprite6;
		
		// Each index contains a full complement of movement points up to that
		//  index being filled with gems.  Index 0 should be empty.
		public Sprite[] frontSprites3;
		public Sprite[] frontSprites6;
		public float pulseTime = 1.5f;

		protected override void ShowMoves(GameState gs) {
			Sprite[] frontSprites = null;
			// Six maximum moves picks the six-point art; any other value falls back to the
			// three-point art, with a warning unless it is 3.
			switch (maxMoves) {
			case 6:
				{
				frontSprites = frontSprites6;
				backImage.sprite = backSprite6;
				} break;
			case 3:
				{
				frontSprites = frontSprites3;
				backImage.sprite = backSprite3;
				} break;
			default:
				{
				Debug.LogWarning("Unexpected max moves: " + maxMoves, gameObject);
				frontSprites = frontSprites3;
				backImage.sprite = backSprite3;
				} break;
			}
			// i counts points left before the tentative move and j after it, both clamped to the
			// sprite range; index 0 means nothing is filled, so that image is disabled. Example:
			// max 6, used 2, maybe 3 gives i=4, j=1.
			int i = maxMoves - movesUsed;
			int j = i - movesMaybe;
			i = Mathf.Clamp(i, 0, frontSprites.Length-1);
			j = Mathf.Clamp(j, 0, frontSprites.Length-1);
			if (j > 0) {
				frontImage.sprite = frontSprites[j];
				frontImage.enabled = true;
			} else {
				frontImage.enabled = false;
			}
			if (i > 0) {
				fadeImage.sprite = frontSprites[i];
				fadeImage.enabled = true;
			} else {
				fadeImage.enabled = false;
			}
			
			Color c = GemCatalog.GemColor(gs.CurrentPlayer.colorGem);
			frontImage.color = c;
			// The fade image starts fully transparent in the player colour; Update pulses its
			// alpha while tentative moves exist.
			c.a = 0;
			fadeImage.color = c;
		}
		
		protected virtual void Update() {
			if (movesMaybe <= 0) return;
			// Triangle wave: f rises from 0 to 1 over the first half of pulseTime and falls back,
			// e.g. with pulseTime 1.5, time 0.75 gives f=1.
			float f = 2*(Time.time % pulseTime)/pulseTime;
			if (f > 1) f = 2 - f;
			SetAlpha(fadeImage, f);
		}
		
		protected virtual void SetAlpha(Graphic graphic, float alpha) {
			Color c = graphic.color;
			c.a = alpha;
			graphic.color = c;
		}
	}
}
