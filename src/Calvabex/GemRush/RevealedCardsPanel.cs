/*
 * Shows the cards revealed by the current subsequence and lets the controlling player mark which
 * ones to keep. UpdateFromGameView opens or closes the panel, stores the subsequence, and writes
 * the instruction. SyncCards rebuilds the card list and prunes selections. ReevaluateMarks redraws
 * the automatic marks from the subsequence's criteria. Clicks go through SelectCard into
 * selectedCards, and ConfirmSelection sends those cards as a ChooseCard order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using TMPro;

namespace Calvabex.GemRush
{
	public class RevealedCardsPanel : GamePanel
	{
		public TextMeshProUGUI instruction;
		public Hideable confirmButton;
		public CardSpread revealedCards;
		public CardView cardTemplate;

		public float cardSelectionTime = 0.2f;
		public List<CardView> selectedCards = new List<CardView>();

		/// <summary>
		/// Holds the subsequence from the last UpdateFromGameView. ReevaluateMarks and SelectCard
		/// read it.
		/// </summary>
		private Subsequence subseq;

		protected override void Start ()
		{
			base.Start();
			// Clicking any card in the spread routes that card's view to SelectCard.
			this.revealedCards.spread.onClick += delegate (GameObject ob)
			{
				this.SelectCard(ob.GetComponent<CardView>());
			};
		}

		public override void UpdateFromGameView (GameView gv)
		{
			if (gv == null)
			{
				gv = GameView.one;
			}
			GameState gameState = gv.gameState;
			if (gameState == null || gameState.gemFound == null || gameState.subseq == null || !this.UsesThisWindow(gameState.subseq))
			{
				this.Open = false;
				return;
			}
			// The panel stays closed during Discard, Draw, and Name phases, except for ChooseName
			// subsequences. It still records the subsequence and its criteria so later mark
			// updates use them.
			if (gameState.subseqPhase == SubseqPhase.Discard || gameState.subseqPhase == SubseqPhase.Draw || (gameState.subseqPhase == SubseqPhase.Name && gameState.subseq.drawType != SubseqType.ChooseName))
			{
				this.Open = false;
				this.subseq = gameState.subseq;
				this.revealedCards.activeCriteria = this.subseq.criteria;
				return;
			}
			bool justOpened = !this.Open;
			this.Open = true;
			this.subseq = gameState.subseq;
			this.revealedCards.SetOwner(gameState.CurrentPlayer);
			if (this.subseq.drawType == SubseqType.DigChoose && gameState.subseqPhase == SubseqPhase.Choose)
			{
				// While choosing in a DigChoose subsequence, no criteria apply, so every card is
				// freely selectable.
				this.revealedCards.activeCriteria = null;
			}
			else
			{
				this.revealedCards.activeCriteria = this.subseq.criteria;
			}
			if (this.subseq.selectAmount > 0 && (this.subseq.drawType != SubseqType.DigChoose || gameState.subseqPhase == SubseqPhase.Choose))
			{
				// For example, a selectAmount of 2 with criteria outside DigChoose gives "Choose 2
				// additional cards to keep", while an amount of 1 drops the plural.
				this.instruction.text = string.Format("Choose {0}{1} card{2} to keep", this.subseq.selectAmount, (this.subseq.criteria != null && this.subseq.drawType != SubseqType.DigChoose) ? " additional" : string.Empty, (this.subseq.selectAmount == 1) ? string.Empty : "s");
			}
			else if (this.subseq.criteria != null)
			{
				// With nothing to choose, the instruction reports how many found cards the
				// criteria keep automatically.
				int keptCount = 0;
				foreach (Card card in gameState.gemFound)
				{
					if (this.subseq.criteria(card, gameState))
					{
						keptCount++;
					}
				}
				this.instruction.text = string.Format("Automatically kept {0} card{1}", keptCount, (keptCount == 1) ? string.Empty : "s");
			}
			else
			{
				this.instruction.text = string.Empty;
			}
			// Confirm is hidden during the Name phase and from a player without control.
			this.confirmButton.SetHidden(gameState.subseqPhase == SubseqPhase.Name || !gv.ClientHasControl);
			this.ReevaluateMarks();
			if (justOpened)
			{
				this.RemoveUnneededCards(gameState.gemFound);
			}
			foreach (CardView cardView in this.revealedCards)
			{
				cardView.HideTransmogrification();
			}
		}

		private bool UsesThisWindow (Subsequence subseq)
		{
			switch (subseq.drawType)
			{
				case SubseqType.Simple:
				case SubseqType.Choose:
				case SubseqType.Rule:
				case SubseqType.Dig:
				case SubseqType.DigChoose:
				case SubseqType.NameRule:
				case SubseqType.NameDig:
				case SubseqType.ChooseName:
					return true;
			}
			return false;
		}

		private void RemoveUnneededCards (IEnumerable<Card> expectedCards)
		{
			var unneededViews = new List<CardView>();
			foreach (CardView cardView in this.revealedCards)
			{
				if (!expectedCards.Contains(cardView.card))
				{
					unneededViews.Add(cardView);
				}
			}
			foreach (CardView unneeded in unneededViews)
			{
				this.revealedCards.RemoveCard(unneeded);
			}
		}

		public void SyncCards (GameView gv)
		{
			if (this.Open)
			{
				if (gv.gameState == null)
				{
					this.ClearCards();
				}
				else
				{
					System.Predicate<Card> criteria = null;
					Subsequence sub = gv.gameState.subseq;
					if (sub != null && sub.criteria != null)
					{
						// Adapts the two-argument criteria into a Predicate that always reads the
						// game view's current state.
						criteria = (Card card) => sub.criteria(card, gv.gameState);
					}
					this.UpdateCards(gv.gameState.gemFound, criteria);
				}
			}
		}

		private void ClearCards ()
		{
			this.UpdateCards(new Card[0], null);
		}

		private void UpdateCards (IEnumerable<Card> currentCards, System.Predicate<Card> criteria = null)
		{
			this.revealedCards.SyncCardList(currentCards);
			// Drops selections whose cards are no longer revealed, then redraws every mark.
			var staleSelections = new List<CardView>();
			foreach (CardView cardView in this.selectedCards)
			{
				if (!currentCards.Contains(cardView.card))
				{
					staleSelections.Add(cardView);
				}
			}
			foreach (CardView stale in staleSelections)
			{
				this.selectedCards.Remove(stale);
			}
			this.revealedCards.DisplayAllMarks(this.selectedCards, criteria);
		}

		public void ReevaluateMarks ()
		{
			// Marks are drawn without criteria when there is no subsequence, when it has no
			// criteria, or during the DigChoose choosing step.
			if (this.subseq == null || this.subseq.criteria == null || (this.subseq.drawType == SubseqType.DigChoose && GameView.one.gameState.subseqPhase == SubseqPhase.Choose))
			{
				this.revealedCards.DisplayAllMarks(this.selectedCards, null);
				return;
			}
			this.revealedCards.DisplayAllMarks(this.selectedCards, (Card card) => this.subseq.criteria(card, GameView.one.gameState));
		}

		public void SelectCard (CardView cardView)
		{
			if (cardView == null)
			{
				Debug.LogWarning("Tried to select null card");
				return;
			}
			if (GameView.one.ClientHasControl && this.subseq.selectAmount > 0)
			{
				GameState gameState = GameView.one.gameState;
				// In the ConfirmDraw phase, a click clears the whole selection instead of toggling
				// one card.
				if (gameState.subseqPhase == SubseqPhase.ConfirmDraw)
				{
					this.selectedCards.Clear();
					this.ReevaluateMarks();
				}
				else if (this.revealedCards.activeCriteria != null && this.revealedCards.activeCriteria(cardView.card, gameState))
				{
					this.selectedCards.Remove(cardView);
				}
				else if (this.selectedCards.Contains(cardView))
				{
					this.revealedCards.DisplayMarked(cardView, false);
					this.selectedCards.Remove(cardView);
				}
				else
				{
					this.revealedCards.DisplayMarked(cardView, true);
					this.selectedCards.Add(cardView);
				}
			}
		}

		public void UnselectAll ()
		{
			this.selectedCards.Clear();
			this.revealedCards.DisplayAllMarks(this.selectedCards, null);
		}

		/// <summary>
		/// Slides a selected card down by half its height, and slides an unselected card back to 0.
		/// </summary>
		private void MarkCardSelected (CardView cardView, bool selected)
		{
			GameObject cardObject = cardView.gameObject;
			RectTransform cardRect = cardView.GetComponent<RectTransform>();
			LeanTween.cancel(cardObject);
			if (selected)
			{
				LeanTween.moveLocalY(cardObject, cardRect.rect.height * -0.5f, this.cardSelectionTime);
			}
			else
			{
				LeanTween.moveLocalY(cardObject, cardRect.rect.height * 0f, this.cardSelectionTime);
			}
		}

		public void ConfirmSelection ()
		{
			if (GameView.one.ClientHasControl)
			{
				// Sends the ids of the selected cards. The selection is cleared only when the
				// order is legal, so a rejected order keeps it for another try.
				var order = new Order(OrderType.ChooseCard, from cv in this.selectedCards
										   select cv.card.id);
				OrderLegality orderLegality = GameView.one.TryOrder(order);
				if (orderLegality == OrderLegality.Legal)
				{
					this.selectedCards.Clear();
				}
			}
		}
	}
}
