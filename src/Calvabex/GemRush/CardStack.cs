/*
 * Shows a pile as at most one retained top card. Each added view is reparented, flipped and
 * tweened onto the stack, then a delayed coroutine destroys the previous top and either keeps or
 * destroys the new view. FindID always returns null, RemoveCard always returns true, and syncing
 * does nothing.
 */
using UnityEngine;
using System.Collections.Generic;
namespace Calvabex.GemRush {
public class CardStack : CardArea {

	public bool faceUp = true;
	public bool retainTop = true;
	public float animTime = 0.4f;
	public CardView top { get; set; }

	public override CardView FindID(int cardID) {
		return null;
	}
	public override bool AddCard(CardView cardView, GameState gs) {
		cardView.HideAllOverlays();
		cardView.SetOwner(null);
		cardView.transform.SetParent(transform, true);
		cardView.FlipTo(faceUp);
		LeanTween.moveLocal(cardView.gameObject, Vector3.zero, animTime);
		LeanTween.size(cardView.GetComponent<RectTransform>(), Vector2.zero, animTime);
		LeanTween.scale(cardView.GetComponent<RectTransform>(), Vector3.one, animTime);
		StartCoroutine(Cull(cardView, animTime));
		return true;
	}
	/// <summary>
	/// Runs after the tween time. With retainTop off, the arriving card is destroyed and top is
	/// cleared.
	/// </summary>
	System.Collections.IEnumerator Cull(CardView cv, float delay) {
		yield return new WaitForSeconds(delay);
		if (top != null && top != cv) Destroy(top.gameObject);
		if (retainTop) top = cv;
		else {
			top = null;
			Destroy(cv.gameObject);
		}
	}
	public override bool RemoveCard(CardView cardView) {
		return true;
	}

	public override void SyncCardList(IEnumerable<Card> currentCards) {}

	public void Clear() {
		if (top != null) {
			Destroy(top.gameObject);
			top = null;
		}
	}
	public override IEnumerator<CardView> GetEnumerator() {
		return null;
	}
}

}
