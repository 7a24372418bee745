using UnityEngine;
using System.Collections.Generic;
using System.Linq;
namespace Calvabex.GemRush {

public class CardSpread : CardArea {

	public Spread spread; // usually attached
	public Subsequence.CardFilter activeCriteria; // filter, set in code

	public Player owningPlayer { get; private set; } // set in code
	public bool faceUp = true;
	public float markTime = 0.2f;
	public float markRaiseRatio = -0.5f;
	
	protected virtual void Awake() {
		if (spread == null) spread = GetComponent<Spread>();
	}

	/// <summary>Find the CardView containing a Card with the given cardID.</summary>
	/// <returns>The CardView or null.</returns>
	public override CardView FindID(int cardID) {
		foreach (var cv in this) {
			if (cv.card.id == cardID) return cv;
		}
		return null;
	}

	/// <returns>If the cardView was Added.</returns>
	public override bool AddCard(CardView cardView, GameState gs) {
		// Ownership is set even when the spread refuses the card.
		cardView.SetOwner(owningPlayer);
		bool added = spread.Add(cardView.gameObject, spread.gameObject.activeInHierarchy);
		if (added && spread.gameObject.activeInHierarchy) {
			cardView.FlipTo(faceUp);
			LeanTween.size(cardView.GetComponent<RectTransform>(), Vector2.zero, cardView.flipTime);
			// Cards failing activeCriteria, or any card with no criteria, rest at the origin
			// unlocked.
			if (activeCriteria == null || !activeCriteria(cardView.card, gs)) {
				LeanTween.moveLocal(cardView.gameObject, Vector3.zero, cardView.flipTime);
				cardView.ShowLock(false);
			}
			else {
				RectTransform spreadRt = (cardView.transform.parent as RectTransform);
				// A negative ratio moves the card down, e.g. a 200 unit tall parent and -0.5 give
				// -100.
				LeanTween.moveLocal(cardView.gameObject, new Vector2(0, spreadRt.rect.height*markRaiseRatio), cardView.flipTime);
				cardView.ShowLock(true);
			}
		}
		return added;
	}

	/// <returns>If the cardView was Removed.</returns>
	public override bool RemoveCard(CardView cardView) {
		return spread.Remove(cardView.gameObject);
	}

	public override void SyncCardList(IEnumerable<Card> currentCards) {
		var remainingCards = currentCards.ToList();
		// check for cards that shouldn't be in the spread
		for (int i = spread.Count-1; i >= 0; i--) {
			var cv = spread[i].GetComponent<CardView>();
			if (cv != null) {
				// Removes one match each, so duplicate cards need one view apiece.
				bool removed = remainingCards.Remove(cv.card);
				if (!removed) {
					// this card view should not be here!
					spread.RemoveAt(i);
				} else {
					cv.FlipTo(faceUp);
				}
			}
		}
		// show cards that should be in the spread
		var newObjects = new List<GameObject>();
		foreach (var card in remainingCards) {
			CardView cv = Instantiate(CardTemplate, transform, false);
			newObjects.Add(cv.gameObject);
			cv.gameObject.SetActive(true);
			cv.SetOwner(owningPlayer);
			cv.DisplayInstant(card, false);
			if (faceUp) {
				cv.FlipTo(card, true);
			}
		}
		// All new views are added at once, after the removals above.
		spread.AddRange(newObjects, false);
	}

	public void SpreadCardsFromOrigin() {
		// Positions snap to the origin with zero offset, then animate out to the normal spread.
		var originalMaxOffset = spread.maxOffset;
		spread.maxOffset = Vector2.zero;
		spread.UpdatePositions(true); // move instantly
		spread.maxOffset = originalMaxOffset;
		spread.UpdatePositions(false); // return to normal
	}

	/// <summary>Mark the card (such as selected or highlighted) or clear the mark</summary>
	/// <returns>If the marked state was changed</returns>
	public bool DisplayMarked(CardView cardView, bool marked = true) {
		var go = cardView.gameObject;
		
		// Cancels running tweens so a previous move or mark cannot fight the new one.
		LeanTween.cancel(go);
		RectTransform spreadRt = (cardView.transform.parent as RectTransform);
		var markedY = 0.0f;
		if (marked) {
			markedY = spreadRt.rect.height*markRaiseRatio;
		}
		// Compares the card's own y with the marked y to decide if the mark changed.
		if (!Mathf.Approximately(go.transform.localPosition.y, markedY)) {
			LeanTween.moveLocalY(go, markedY, markTime);
			return true;
		}
		return false;
	}
	public bool DisplayAllMarks(IEnumerable<CardView> markedList, System.Predicate<Card> markedRule = null) {
		bool changed = false;
		foreach (var cv in this) {
			bool mark = false, locked = false;
			// use the rule if possible, otherwise use the list
			if (markedRule != null && markedRule(cv.card)) {
				mark = true;
				locked = true;
			}
			else if (markedList != null && markedList.Contains(cv)) {
				mark = true;
			}
			
			// The call comes first so every card is updated even after changed is already true.
			changed = DisplayMarked(cv, mark) || changed;
			if (cv.IsLocked != locked) {
				cv.ShowLock(locked);
				changed = true;
			}
		}
		return changed;
	}
	public bool DisplayAllMarks(System.Predicate<Card> markedRule) {
		return DisplayAllMarks(null, markedRule);
	}

	public void SetOwner(Player owner) {
		if (owningPlayer != owner) {
			owningPlayer = owner;
			foreach (var cv in spread.Contents<CardView>()) {
				cv.SetOwner(owner);
			}
		}
	}

	public override IEnumerator<CardView> GetEnumerator() {
		return spread.Contents<CardView>().GetEnumerator();
	}
}

}
