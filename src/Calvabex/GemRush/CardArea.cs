/*
 * Abstract base for on-screen card containers. Subclasses supply finding, adding, removing and
 * enumerating card views, and this base builds removal by ID and card listing on top of those. New
 * views come from the manager's shared template.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Calvabex.GemRush {

public abstract class CardArea : MonoBehaviour, IEnumerable<CardView> {

	public abstract CardView FindID(int cardID);
	public abstract bool AddCard(CardView cardView, GameState gs);
	public abstract bool RemoveCard(CardView cardView);
	public abstract void SyncCardList(IEnumerable<Card> currentCards);
	public abstract IEnumerator<CardView> GetEnumerator();

	/// <summary>
	/// Returns false when no view with this ID is found here; otherwise it returns whatever
	/// RemoveCard reports.
	/// </summary>
	public virtual bool RemoveID(int cardID) {
		CardView cv = FindID(cardID);
		if (cv == null) {
			return false;
		}
		return RemoveCard(cv);
	}

	IEnumerator IEnumerable.GetEnumerator() {
		return GetEnumerator();
	}

	protected CardView CardTemplate { get { return CardAreaManager.one.CardTemplate; } }

	/// <summary>
	/// Iteration is lazy, so the result reflects the area's contents when it is enumerated, not
	/// when it is called.
	/// </summary>
	public IEnumerable<Card> Cards() {
		foreach (CardView cv in this) {
			yield return cv.card;
		}
	}
}

}
