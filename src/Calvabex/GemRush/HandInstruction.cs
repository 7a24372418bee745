/*
 * Sets the instruction text and the confirm and cancel buttons shown with the hand, based on whose
 * turn it is and what must be discarded.
 */
using System;
using UnityEngine;
using TMPro;

namespace Calvabex.GemRush {
	public class HandInstruction : MonoBehaviour {
		public TextMeshProUGUI instruction;
		public GameObject confirmButton;
		public GameObject cancelButton;
		
		public void UpdateFromGameView(GameView gv) {
			if (gv == null) {
				gv = GameView.one;
			}
			GameState gs = gv.gameState;
			bool showInstruction = false;
			bool showConfirm = false;
			bool showCancel = false;
			
			// Nothing is shown unless this client has control or the bot loop runs; these checks
			// read GameView.one even when another view was passed in.
			if (!GameView.one.ClientHasControl && !GameView.one.botLoop) {
				// Don't show anything
			} else if (gs.subseq != null) {
				if (gs.subseqPhase == SubseqPhase.Discard) {
					showInstruction = true;
					showCancel = true;
					switch (gs.subseq.discard) {
					case DiscardType.None:
						{
						Debug.LogWarning("Trying to discard none");
						instruction.text = "Discard None";
						} break;
					case DiscardType.One:
						{
						instruction.text = "Discard One";
						} break;
					case DiscardType.All:
						{
						instruction.text = "Discard All";
						} break;
					case DiscardType.AnyAmount:
						{
						instruction.text = "Discard Any Number";
						} break;
					case DiscardType.OrichalcumOrDiamond:
						{
						instruction.text = "Discard <size=125%><sprite name=\"D\"></size> or <size=125%><sprite name=\"A\"></size>";
						} break;
					// Any other discard type is cast to a Gem and shown as that gem's sprite tag.
					default:
						{
						instruction.text = "Discard <size=125%>" + Gems.Sprite((Gem)gs.subseq.discard) + "</size>";
						} break;
					}
				} else if (gs.subseqPhase == SubseqPhase.CopyAbility) {
					showCancel = true;
				}
			} else if (gs.Phase == TurnPhase.Discard) {
				showInstruction = true;
				
				// The limit is MaxHandSize, replaced by prestidigitationLimit when patience is set
				// or else capped by it; a negative limit means it doesn't apply. Example: hand 9,
				// MaxHandSize 7, limit 5 without patience gives "Discard 4".
				int maxHandSize = gs.CurrentPlayer.MaxHandSize;
				if (gs.CurrentPlayer.prestidigitationLimit >= 0) {
					if (gs.CurrentPlayer.patience) {
						maxHandSize = gs.CurrentPlayer.prestidigitationLimit;
					} else {
						maxHandSize = Math.Min(maxHandSize, gs.CurrentPlayer.prestidigitationLimit);
					}
				}
				instruction.text = "Discard " + (gs.CurrentPlayer.hand.Count - maxHandSize);			
			}
			instruction.gameObject.SetActive(showInstruction);
			// Confirm appears exactly when the instruction does, since showConfirm stays false.
			confirmButton.SetActive(showInstruction ? true : showConfirm);
			cancelButton.SetActive(showCancel);
		}
		
		public void Hide() {
			instruction.gameObject.SetActive(false);
		}
	}
}
