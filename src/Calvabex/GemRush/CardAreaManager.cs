/*
 * Moves card views between the hand, pile and reveal areas and keeps the draw and discard counter
 * labels in step. Game locations map to areas, and a player's hand is chosen by whether that
 * player is the viewer, the current player, or neither. MoveCards moves one card per step on a
 * coroutine with shrinking gaps. Each move pushes AnimationFinishTime later, and the run ends by
 * resetting the counters from the game state.
 */
using UnityEngine;
using System.Collections.Generic;

using TMPro;

namespace Calvabex.GemRush {

public class CardAreaManager : MonoBehaviour {
	/// <summary>
	/// Assigned in the constructor, so the last constructed manager is the one returned.
	/// </summary>
	public static CardAreaManager one;

	public SoundEffect sound;
	public SoundEffect burnSound;
	
	public CardArea viewpointHand;
	public CardArea activeHand;
	public CardArea[] playerHands;
	public CardArea draw;
	public CardArea discard;
	public CardArea burn;
	public CardArea reveal;

	public CardView CardTemplate { get { return currentCardTemplate ?? CardView.template; } }
	public CardView currentCardTemplate;
	public TextMeshProUGUI drawSize;
	/// <summary>
	/// Running counts that moves adjust card by card; SyncPileSizes overwrites them from the game
	/// state.
	/// </summary>
	int lastDrawSize;
	public TextMeshProUGUI discardSize;
	int lastDiscardSize;
	
	public float cardSeparation = 0.1f;
	public int countBeforeAcceleration = 3;
	public float acceleration = 1.1f;
	/// <summary>
	/// Uses unscaled real time, and Mathf.Max means it only ever moves later.
	/// </summary>
	public float AnimationFinishTime {get;private set;}
	
	const float animationTimeBuffer = 0.5f;
	
	public CardAreaManager() {
		one = this;
	}
	
	GameView gv {get {return GameView.one;}}
	GameState gs {get {return gv.gameState;}}
	
	public CardArea AreaForLocation(CardLocation cardLocation) {
		switch (cardLocation) {
			case CardLocation.Player0Hand: return AreaForPlayer(0);
			case CardLocation.Player1Hand: return AreaForPlayer(1);
			case CardLocation.Player2Hand: return AreaForPlayer(2);
			case CardLocation.Player3Hand: return AreaForPlayer(3);
			case CardLocation.Player4Hand: return AreaForPlayer(4);
			case CardLocation.Player5Hand: return AreaForPlayer(5);
			case CardLocation.Player6Hand: return AreaForPlayer(6);
			
			case CardLocation.DrawPile: return draw;
			case CardLocation.DiscardPile: return discard;
			case CardLocation.BurnPile: return burn;
			case CardLocation.Revealed: return reveal;
			default: {
				Debug.LogWarning("Unrecognized card location: "+cardLocation, this.gameObject);
				return null;
			}
		}
	}
	/// <summary>
	/// The viewer check runs first, so a viewer who is also the current player gets viewpointHand.
	/// Everyone else indexes playerHands, which must cover playerNum.
	/// </summary>
	public CardArea AreaForPlayer(int playerNum) {
		if (gv.ViewpointPlayerNum == playerNum) {
			return viewpointHand;
		}
		else if (gs.currentPlayerNum == playerNum) {
			return activeHand;
		}
		else {
			return playerHands[playerNum];
		}
	}
	public void MoveCard(int cardID, CardLocation from, CardLocation to, GameState gs) {
		MoveCard(cardID, AreaForLocation(from), AreaForLocation(to), gs);
	}
	public void MoveCard(int cardID, CardArea fromArea, CardArea toArea, GameState gs) {
		if (fromArea == null || toArea == null) {
			Debug.LogError("Unable to animate card movement", this.gameObject);
			return;
		}
		
		// Destroys any view of this card already in the target so the card is never shown there
		// twice.
		CardView cv;
		cv = toArea.FindID(cardID);
		if (cv != null) {
			toArea.RemoveCard(cv);
			Destroy(cv.gameObject);
		}
		cv = fromArea.FindID(cardID);
		// When the source has no view (a CardStack always reports none), a new view is made at the
		// source's transform and animated to the target.
		if (cv != null) {
			toArea.AddCard(cv, gs);
			fromArea.RemoveCard(cv);
		}
		else {
			cv = InstantiateCardNear(cardID, fromArea.transform);
			toArea.AddCard(cv, gs);
		}
		if (fromArea == draw && drawSize != null) {
			lastDrawSize--;
			drawSize.text = lastDrawSize.ToString();
		}
		if (discardSize != null) {
			if (fromArea == discard) {
				lastDiscardSize--;
				discardSize.text = lastDiscardSize.ToString();
			}
			if (toArea == discard) {
				lastDiscardSize++;
				discardSize.text = lastDiscardSize.ToString();
			}
		}
		
		if (sound != null) {
			sound.PlaySound();
		}
		// Example: a move at real time 10.0 sets the finish time to at least 10.5.
		AnimationFinishTime = Mathf.Max(AnimationFinishTime, Time.realtimeSinceStartup + animationTimeBuffer);
	}

	public void MoveCards(IEnumerable<int> cardIDs, CardLocation from, CardLocation to, GameState gs) {
		StartCoroutine(GraduallyMoveCards(cardIDs, from, to, gs));
	}
	IEnumerator<WaitForSeconds> GraduallyMoveCards(IEnumerable<int> cardIDs, CardLocation from, CardLocation to, GameState gs) {
		// wait a tick so initial "setup" messages can be processed
		yield return null;

		if (to == CardLocation.BurnPile && burnSound != null) {
			burnSound.PlaySound();
		}
		
		if (from == CardLocation.DrawPile && to == CardLocation.Revealed) {
			// Resets the draw counter to the sum of both lists before the per-card decrements
			// count down from it.
			lastDrawSize = gs.gemDraw.Count + gs.gemFound.Count;
		}
		if (from == CardLocation.DiscardPile) {
			SyncTopDiscard(gs);
		}
		
		// With the defaults 0.1, 3 and 1.1, cards one to four each wait 0.1 s, card five waits
		// 0.0909 s, card six waits 0.0826 s, and so on.
		float delay = cardSeparation;
		int count = 0;
		foreach (int id in cardIDs) {
			MoveCard(id, from, to, gs);
			yield return new WaitForSeconds(delay);
			count++;
			if (count > countBeforeAcceleration) {
				delay /= acceleration;
			}
		}
		
		// Reads the live GameView state rather than the gs argument.
		SyncPileSizes(GameView.one.gameState);
	}
	
	public void SyncPileSizes(GameState gs) {
		if (gs != null) {
			if (drawSize != null) {
				lastDrawSize = gs.gemDraw.Count;
				drawSize.text = lastDrawSize.ToString();
			}
			if (discardSize != null) {
				lastDiscardSize = gs.gemDiscard.Count;
				discardSize.text = lastDiscardSize.ToString();
			}
		}
	}
	public void SyncTopDiscard(GameState gs) {
		// Only a CardStack can be cleared or checked for its top card. Any other discard area gets
		// a new top view whenever the pile is non-empty.
		var cs = discard as CardStack;
		if (gs.gemDiscard.Count == 0) {
			if (cs != null) {
				cs.Clear();
			}
		}
		else {
			if (cs == null || cs.top == null || cs.top.card != gs.gemDiscard[gs.gemDiscard.Count-1]) {
				var cv = InstantiateCardNear(gs.gemDiscard[gs.gemDiscard.Count-1].id, discard.transform);
				cv.DisplayInstant(true);
				discard.AddCard(cv, gs);
			}
		}
	}
	
	private CardView InstantiateCardNear(int cardID, Transform parent) {
		var card = Cards.deck[cardID];
		var cv = Instantiate(CardTemplate, parent, false);
		cv.gameObject.SetActive(true);
		cv.DisplayInstant(card, false);
		cv.CheckTransmogrification(gs);
		return cv;
	}
}

}
