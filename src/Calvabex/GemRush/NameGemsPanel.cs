/*
 * Lets the current player name gems while a subsequence asks for them. It shows one clickable icon
 * and one highlight underlay per Gem index, and tracks the choice in isNamed. Each click updates
 * isNamed, animates the change, and sends a ConsiderNames order. An illegal order resyncs the
 * icons from the game state's named gems. Confirm sends the final NameGems order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Calvabex.GemRush
{
	public class NameGemsPanel : GamePanel
	{
		public static NameGemsPanel one;

		public TextMeshProUGUI instruction;
		public Hideable confirmButton;

		/// <summary>
		/// Entry i stands for gem (Gem)i. selectedUnderlays is indexed the same way, so it must be
		/// at least as long as this array.
		/// </summary>
		public GemView[] nameableGems;
		public CanvasGroup[] selectedUnderlays;
		public Color selectedColor = Color.white;
		public Color unselectedColor = Color.gray;
		private float selectedAlpha = 1f;
		private float unselectedAlpha = 0f;

		public float fadeTime = 0.2f;
		public LeanTweenType ease = LeanTweenType.easeInOutQuart;

		/// <summary>
		/// Sized in Awake to match nameableGems. ShowNamed runs only where an entry actually
		/// changes, which avoids restarting tweens.
		/// </summary>
		private bool[] isNamed;
		private int desiredCount;

		public NameGemsPanel ()
		{
			NameGemsPanel.one = this;
		}

		protected override void Awake ()
		{
			base.Awake();
			// Set up all the Gem symbols to be clickable
			for (int ind = 0; ind < this.nameableGems.Length; ind++)
			{
				// The gem is declared inside the loop, so each click listener captures its own
				// value.
				var gem = (Gem)ind;
				this.nameableGems[ind].ShowGem(gem, Skill.None);
				this.nameableGems[ind].color = unselectedColor;
				Button button = this.nameableGems[ind].gameObject.AddComponent<Button>();
				button.onClick.AddListener(delegate () {
					this.ChooseGem(gem);
				});
			}
			for (int ind = 0; ind < this.selectedUnderlays.Length; ind++)
			{
				this.selectedUnderlays[ind].alpha = unselectedAlpha;
			}
			this.isNamed = new bool[this.nameableGems.Length];
			for (int i = 0; i < this.isNamed.Length; i++)
			{
				this.isNamed[i] = false;
			}
		}

		public override void UpdateFromGameView (GameView gv = null)
		{
			if (gv == null)
			{
				gv = GameView.one;
			}
			GameState gameState = gv.gameState;
			// The panel closes when there is no subsequence, when fewer than one gem is to be
			// named, or during the Discard phase.
			if (gameState == null || gameState.subseq == null || gameState.subseq.gemsToName < 1 || gameState.subseqPhase == SubseqPhase.Discard)
			{
				this.Open = false;
				this.ClearGems();
			}
			else
			{
				this.Open = true;
				// Confirm is available only in the Name phase to the player who has control.
				this.confirmButton.SetHidden(gameState.subseqPhase != SubseqPhase.Name || !gv.ClientHasControl);
				this.desiredCount = gameState.subseq.gemsToName;
				if (this.desiredCount == 1)
				{
					this.instruction.text = "Choose a Gem";
				}
				else
				{
					this.instruction.text = string.Format("Choose {0} Gems", this.desiredCount);
				}
				// Mirrors the gems already named in the game state, such as choices made on
				// another client.
				this.SetGems(gameState.namedGems);
			}
		}

		public void SyncGems (GameView gv)
		{
			if (this.Open)
			{
				if (gv.gameState == null || gv.gameState.subseq == null)
				{
					this.ClearGems();
				}
				else
				{
					this.SetGems(gv.gameState.namedGems);
				}
			}
		}

		public void ChooseGem (Gem gem)
		{
			this.ChooseGem((int)gem);
		}

		public void ChooseGem (int gemIndex)
		{
			GameView gv = GameView.one;
			GameState gameState = gv.gameState;
			// Clicks are ignored outside the Name phase and for a player without control.
			if (gameState.subseqPhase != SubseqPhase.Name || !gv.ClientHasControl)
			{
				return;
			}
			if (this.desiredCount == 1)
			{
				for (int i = 0; i < this.nameableGems.Length; i++)
				{
					bool named = i == gemIndex;
					if (this.isNamed[i] != named)
					{
						this.isNamed[i] = named;
						this.ShowNamed(i, named);
					}
				}
			}
			else
			{
				// For several gems, each click toggles one gem. Nothing here limits how many are
				// named; the order's legality check decides that.
				this.isNamed[gemIndex] = !this.isNamed[gemIndex];
				this.ShowNamed(gemIndex, this.isNamed[gemIndex]);
			}
			this.RecordConsiderations();
		}

		public void SetGems (IEnumerable<Gem> chosenGems)
		{
			if (chosenGems == null)
			{
				chosenGems = new Gem[0];
			}
			for (int i = 0; i < this.nameableGems.Length; i++)
			{
				bool chosen = chosenGems.Contains((Gem)i);
				if (this.isNamed[i] != chosen)
				{
					this.isNamed[i] = chosen;
					this.ShowNamed(i, chosen);
				}
			}
		}

		public void ClearGems ()
		{
			this.SetGems(new Gem[0]);
		}

		private void ShowNamed (int gemIndex, bool named)
		{
			LeanTween.cancel(this.nameableGems[gemIndex].gameObject);
			// Tweens the icon from its current colour toward the selected or unselected colour,
			// after cancelling any tween already running on it.
			LeanTween.value(this.nameableGems[gemIndex].gameObject, delegate (Color color)
			{
				this.nameableGems[gemIndex].color = color;
			}, this.nameableGems[gemIndex].color, named ? this.selectedColor : this.unselectedColor, this.fadeTime).setEase(this.ease);

			LeanTween.cancel(this.selectedUnderlays[gemIndex].gameObject);
			LeanTween.alphaCanvas(this.selectedUnderlays[gemIndex], named ? this.selectedAlpha : this.unselectedAlpha, this.fadeTime).setEase(this.ease);
		}

		private void RecordConsiderations ()
		{
			if (GameView.one.ClientHasControl)
			{
				// Collects the named gem indices in ascending order.
				var list = new List<int>();
				int i;
				for (i = 0; i < this.isNamed.Length; i++)
				{
					if (this.isNamed[i])
					{
						list.Add(i);
					}
				}
				var order = new Order(OrderType.ConsiderNames, list);
				if (GameView.one.TryOrder(order) == OrderLegality.Legal)
				{
					// When the order is legal, the revealed card marks are recomputed, since those
					// marks come from the subsequence's criteria.
					GameView.one.revealedCardsPanel.ReevaluateMarks();
				}
				else
				{
					// When the order is rejected, the icons revert to the gems recorded in the
					// game state.
					this.SyncGems(GameView.one);
				}
			}
		}

		public void Confirm ()
		{
			if (GameView.one.ClientHasControl)
			{
				var list = new List<int>();
				int i;
				for (i = 0; i < this.isNamed.Length; i++)
				{
					if (this.isNamed[i])
					{
						list.Add(i);
					}
				}
				var order = new Order(OrderType.NameGems, list);
				if (GameView.one.TryOrder(order) == OrderLegality.Legal)
				{
					// After a legal order, the panel refreshes from the game view, which may close
					// it.
					this.UpdateFromGameView();
				}
			}
		}
	}
}
