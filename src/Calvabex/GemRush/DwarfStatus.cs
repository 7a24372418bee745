/*
 * Shows one player's portrait, gem, skill, score, hand size, movement points and hand of cards
 * from a GameState, and fades the whole group out when its player number matches no player.
 * UpdateFromGameState finds the state and player and hands them to UpdateDisplay, which sets each
 * optional widget and decides whether moves and hand appear. The hand is fully resynced only when
 * it turns from inactive to active; otherwise only its warp overlays are refreshed. Set switches
 * the shown player and respreads the hand from its origin only when the number changed.
 */
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Calvabex.GemRush {
	public class DwarfStatus : MonoBehaviour {
		public CanvasGroup entireDisplay;
		// Multiple DwarfStatus objects can exist simultaneously (one for newest
		//   selected player and one for whose turn it is).  Because cards from a
		//   Deck can only belong to one display, note whether this object is the
		//   display for the viewpoint player.
		public bool viewpointPlayerDisplay;
		public Image portrait;
		public Image gem;
		public Image skill;
		public Color portraitNormalColor = Color.white;
		public Color portraitInactiveColor = Color.gray;
		public Slideshow skillShine;
		public TextMeshProUGUI score;
		public TextMeshProUGUI handSize;
		public MovementPointView moves;
		public CardSpread hand;
		public bool verbose = false;
		public int playerNum = -1;
		
		/// <summary>
		/// With no argument this falls back to GameView.one's state; a null state leaves the
		/// display untouched, while a playerNum of -1 or past the end of the list gives a null
		/// player, which hides the display.
		/// </summary>
		public void UpdateFromGameState(GameState gs = null) {
			if (gs == null) {
				gs = GameView.one.gameState;
			}
			if (gs == null) {
				return;
			}
			Player player = null;
			if (playerNum >= 0 && playerNum < gs.players.Count) {
				player = gs.players[playerNum];
			}
			UpdateDisplay(gs, player, GameView.one.ViewpointPlayerNum == playerNum);
		}
		
		private void UpdateDisplay(GameState gs, Player player, bool isViewpointPlayer = false) {
			if (player == null) {
				if (entireDisplay != null) {
					entireDisplay.alpha = 0f;
				}
				return;
			}			
			if (entireDisplay != null) {
				entireDisplay.alpha = 1f;
			}
			if (portrait != null) {
				portrait.sprite = GemCatalog.PlayerSprite(player.colorGem);
				if (player.status == Player.Status.Playing) {
					portrait.color = portraitNormalColor;
				} else {
					portrait.color = portraitInactiveColor;
				}
			}
			if (gem != null) {
				gem.sprite = GemCatalog.GemSprite(player.colorGem);
			}
			if (skill != null) {
				skill.sprite = SkillCatalog.SkillSprite(player.skill);
			}
			if (score != null) {
				score.text = player.score.ToString();
			}
			if (handSize != null) {
				handSize.text = player.hand.Count.ToString();
			}
			if (moves != null) {
				// A display showing the viewpoint player but not marked as the viewpoint display
				// hides moves and hand, because a card can belong to only one display; otherwise
				// moves appear only for the current player.
				if (isViewpointPlayer && !viewpointPlayerDisplay) {
					moves.gameObject.SetActive(false);
				} else if (gs.CurrentPlayer != player) {
					moves.gameObject.SetActive(false);
				} else {
					moves.gameObject.SetActive(true);
					moves.UpdateFromGameState(gs);
				}
			}
			if (hand != null) {
				if (isViewpointPlayer && !viewpointPlayerDisplay) {
					hand.gameObject.SetActive(false);
				} else {
					// Resyncing only on reactivation avoids rebuilding an already visible hand on
					// every update; a visible hand just gets its warp overlays recomputed.
					if (!hand.gameObject.activeSelf) {
						hand.gameObject.SetActive(true);
						SyncHand(gs);
					} else {
						UpdateWarpOverlaysOnHand(gs);
					}
				}
			}
		}
		
		public void SyncHand(GameState gs) {
			if (hand != null) {
				if (playerNum >= 0 && playerNum < gs.players.Count) {
					hand.SyncCardList(gs.players[playerNum].hand);
					UpdateWarpOverlaysOnHand(gs);
				} else {
					hand.spread.Clear();
				}
			}
		}
	
		public void SyncHandTo(IEnumerable<Card> cards) {
			if (hand != null) { 
				hand.SyncCardList(cards);
			}
		}
		
		private void UpdateWarpOverlaysOnHand(GameState gs) {
			// Warp overlays light only on the viewpoint display, for the current player, in the
			// Move phase, with no subsequence running and a tentative room at nonzero distance;
			// each card then shows one if its current gems for the current player include
			// Warpstone.
			bool activeWarpCards = viewpointPlayerDisplay && gs.currentPlayerNum == playerNum && gs.Phase == TurnPhase.Move && gs.subseq == null && gs.TentativeRoom.distFromPlayer != 0;
			foreach (var cardView in hand) {
				cardView.ShowWarp(activeWarpCards && cardView.card.CurrentGems(gs, gs.CurrentPlayer).Contains(Gem.Warpstone));
			}
		}
		
		public void Set(int playerNum, GameState gs) {
			// Compared before overwriting, so a call with the same number only refreshes, and a
			// new number also resyncs and respreads the hand; a negative number gives the hand a
			// null owner.
			bool newPlayer = (playerNum != this.playerNum);
			this.playerNum = playerNum;
			if (hand != null) hand.SetOwner(playerNum < 0 ? null : gs.players[playerNum]);
			UpdateFromGameState(gs);
			if (newPlayer && hand != null) {
				if (verbose) Debug.Log("Spreading hand", gameObject);
				SyncHand(gs);
				hand.SpreadCardsFromOrigin();
			}
		}

		public void ShowSkillDetail() {
			// Does nothing when there is no view or state, or the player number is out of range.
			if (GameView.one == null || GameView.one.gameState == null) return;
			if (playerNum >= 0 && playerNum < GameView.one.gameState.players.Count) {
				GameView.one.ShowSkillDetail(GameView.one.gameState.players[playerNum].skill);
			}
		}
	}
}
