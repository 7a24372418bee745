/*
 * Shows, during the build phase, what the door being built costs, how the selected hand cards pay
 * for it, which paid gems are left over as extras, and the score the build would earn.
 * UpdateFromGameView drives everything. It opens or closes the panel, works out the cost, totals
 * the gems on the selected cards, and then calls ShowPayment and UsableExtras in that order.
 * ShowPayment can overwrite the Warpstone and Orichalcum counts in the shared paid group when
 * Transmutation applies, and UsableExtras and the Decoration check then read those reduced counts.
 * Every gem icon is cloned from gemTemplate into one of three containers, and each container is
 * emptied before it is refilled.
 */
using System.Linq;
using UnityEngine;
using TMPro;

namespace Calvabex.GemRush
{
	public class ConstructionPanel : GamePanel
	{
		/// <summary>
		/// Assigned in the constructor, so it refers to the most recently constructed panel.
		/// </summary>
		public static ConstructionPanel one;

		public GemView gemTemplate;
		public Transform costGemContainer, spentGemContainer, extraGemContainer;
		public TextMeshProUGUI score;
		public UnityEngine.UI.Image skillForScore;
		public UnityEngine.UI.Toggle forceUseWarpstone;

		public ConstructionPanel ()
		{
			ConstructionPanel.one = this;
		}

		protected override void Awake ()
		{
			base.Awake();
		}

		public override void UpdateFromGameView (GameView gv)
		{
			if (gv == null)
			{
				gv = GameView.one;
			}
			GameState gameState = gv.gameState;
			// The panel shows only while the client or the bot loop is acting in the Build phase.
			// A closed panel returns here without touching its containers, so they keep whatever
			// they showed last.
			this.Open = (gv.ClientHasControl || gv.botLoop) && gameState.Phase == TurnPhase.Build;
			if (!this.Open)
			{
				return;
			}
			GemGroup cost = gameState.DoorBeingBuilt.cost;
			// Reaching the room takes distFromPlayer + 1 moves. For example, a distance of 2 with
			// 2 moves remaining needs 3 > 2, so one Warpstone is added. The cost is copied first
			// so the door's own cost group is never changed.
			if (gameState.TentativeRoom.distFromPlayer + 1 > gameState.movesRemaining)
			{
				cost = new GemGroup(cost);
				cost.AddGem(Gem.Warpstone, 1);
			}
			this.ShowGems(cost, this.costGemContainer);
			// Totals every gem on every selected card, as each card reads in the current game
			// state.
			GemGroup paid = new GemGroup();
			foreach (CardView cardView in gv.selectedHandCards)
			{
				paid.AddRange(cardView.card.CurrentGems(gameState, gameState.CurrentPlayer));
			}
			// Excavation can cover cost gems only on a one-point door, and only while the player's
			// skill is not exhausted.
			bool excavate = gameState.DoorBeingBuilt.points == 1 && gameState.CurrentPlayer.HasSkill(Skill.Excavation) && !gameState.CurrentPlayer.skillExhausted;
			// This also rewrites paid's Warpstone and Orichalcum counts under Transmutation, so it
			// must run before UsableExtras.
			int oblationCount = this.ShowPayment(cost, paid, gameState, gameState.CurrentPlayer, excavate);
			GemGroup extras = this.UsableExtras(gv.selectedHandCards, cost, paid, gameState, gameState.CurrentPlayer);
			this.ShowGems(extras, this.extraGemContainer);
			if (this.score != null)
			{
				// Each usable extra Orichalcum adds a point. For example, a 4-point door with 1
				// extra Orichalcum and the Ostentation skill scores 4 + 1 + 2 = 7. The single
				// skill icon ends up showing whichever of the checks below matched last.
				int points = gameState.DoorBeingBuilt.points + extras[Gem.Orichalcum];
                this.skillForScore.enabled = false;
				if (gameState.CurrentPlayer.HasSkill(Skill.Ostentation) && gameState.DoorBeingBuilt.points >= 4)
				{
					points += 2;
                    this.skillForScore.sprite = SkillCatalog.SkillSprite(Skill.Ostentation);
                    this.skillForScore.enabled = true;
				}
				if (gameState.CurrentPlayer.HasSkill(Skill.Oblation))
				{
					// Each cost slot covered by Oblation costs one point, using the count returned
					// by ShowPayment.
					points -= oblationCount;
                    this.skillForScore.sprite = SkillCatalog.SkillSprite(Skill.Oblation);
                    this.skillForScore.enabled = true;
				}
				if (gameState.CurrentPlayer.HasSkill(Skill.Decoration) && (paid[Gem.Warpstone] > 0 || extras[Gem.Orichalcum] > 0))
				{
					points++;
                    this.skillForScore.sprite = SkillCatalog.SkillSprite(Skill.Decoration);
                    this.skillForScore.enabled = true;
				}
				// Concentration adds a point only when every card in the hand is selected.
				if (gameState.CurrentPlayer.HasSkill(Skill.Concentration) && gv.selectedHandCards.Count == gameState.CurrentPlayer.hand.Count)
				{
					points++;
                    this.skillForScore.sprite = SkillCatalog.SkillSprite(Skill.Concentration);
                    this.skillForScore.enabled = true;
				}
				this.score.text = points.ToString();
			}
		}

		/// <summary>
		/// Replaces the container's contents with one plain gem icon for each gem the group
		/// enumerates.
		/// </summary>
		protected void ShowGems (GemGroup gems, Transform container)
		{
			this.DeleteChildren(container);
			foreach (Gem gem in gems)
			{
				GemView gemView = Object.Instantiate<GemView>(this.gemTemplate, container, false);
				gemView.gameObject.SetActive(true);
				gemView.ShowGem(gem, Skill.None);
			}
		}

		/// <summary>
		/// Lays out one icon per cost slot, gem sort by gem sort. Each slot takes the first source
		/// that applies, in this order: the exact gem, Echoglass, Diamond, one Improvisation gem,
		/// the Specialization colour gem, Excavation, one Preparation move, then Oblation. A slot
		/// with no source is hidden. Hidden slots other than Warpstone can then be filled by
		/// Transmutation pairs. Returns how many slots Oblation covered.
		/// </summary>
		protected int ShowPayment (GemGroup cost, GemGroup paid, GameState gs, Player player, bool excavate)
		{
			this.DeleteChildren(this.spentGemContainer);
			// Works on a copy so that paid keeps its counts, except for the two write-backs at the
			// end of the Transmutation branch.
			GemGroup paidRemaining = new GemGroup(paid);
			// A value of -1 means there is no Improvisation gem available. Otherwise it holds a
			// gem code, which is used once and then reset.
			int improvGem = -1;
			if (player.HasSkill(Skill.Improvisation))
			{
				improvGem = paidRemaining.ImprovGemFor(cost, player, false);
			}
			bool prepare = false;
			if (player.HasSkill(Skill.Preparation))
			{
				// Travel moves are not deducted when a Warpstone is paid. For example, 4 moves
				// with distance 1 and no Warpstone leaves 4 - 2 = 2, which enables Preparation;
				// with distance 2 it leaves 1, which does not.
				int movesLeft = gs.movesRemaining;
				if (paidRemaining[Gem.Warpstone] <= 0)
				{
					movesLeft -= gs.TentativeRoom.distFromPlayer + 1;
				}
				if (movesLeft >= 2)
				{
					prepare = true;
				}
			}
			var uncoveredGrays = new System.Collections.Generic.List<GemView>();
			var oblationCount = 0;
			foreach (Gem gem in Gems.All)
			{
				// This flag resets for each gem sort. It becomes true only once a slot of this
				// sort has been paid with the exact gem.
				var isNotFirstGemOfSort = false;
				for (var j = 0; j < cost[gem]; j++)
				{
					var gemView = Instantiate<GemView>(this.gemTemplate, this.spentGemContainer, false);
					gemView.gameObject.SetActive(true);
					if (paidRemaining[gem] > 0)
					{
						paidRemaining[gem]--;
						gemView.ShowGem(gem);
						isNotFirstGemOfSort = true;
					}
					else if (isNotFirstGemOfSort && paidRemaining[Gem.Echoglass] > 0)
					{
						// Echoglass fills a slot only after an earlier slot of the same sort took
						// the exact gem. For example, a cost of two of one standard gem is fully
						// covered by one of that gem plus one Echoglass, but two Echoglass alone
						// leave both slots uncovered at this step.
						paidRemaining[Gem.Echoglass]--;
						gemView.ShowGem(Gem.Echoglass);
					}
					else if (paidRemaining[Gem.Diamond] > 0 && Gems.IsStandard(gem))
					{
						// Diamond substitutes only for standard gems.
						paidRemaining[Gem.Diamond]--;
						gemView.ShowGem(Gem.Diamond);
					}
					else if (improvGem >= 0 && gem != Gem.Warpstone)
					{
						// Improvisation covers at most one slot, and never a Warpstone slot.
						gemView.ShowGemCode(improvGem, Skill.Improvisation);
						improvGem = -1;
					}
					else if (player.HasSkill(Skill.Specialization) && gem != Gem.Warpstone && paidRemaining[player.colorGem] > 0)
					{
						paidRemaining[player.colorGem]--;
						gemView.ShowGem(player.colorGem, Skill.Specialization);
					}
					else if (excavate && gem != Gem.Warpstone)
					{
						// Excavation covers every remaining non-Warpstone slot without using up
						// any paid gem.
						gemView.ShowGemCode(GemCatalog.FreeGem, Skill.Excavation);
					}
					else if (prepare && gem != Gem.Warpstone)
					{
						// Preparation covers only one slot, because the flag is cleared here.
						prepare = false;
						gemView.ShowGemCode(GemCatalog.MoveGem, Skill.Preparation);
					}
					else if (player.HasSkill(Skill.Oblation) && gem != Gem.Warpstone)
					{
						// Oblation covers all remaining non-Warpstone slots, and each one is
						// counted for the score penalty.
						gemView.ShowGemCode(GemCatalog.VictoryGem, Skill.Oblation);
						oblationCount++;
					}
					else
					{
						// Uncovered Warpstone slots stay hidden and are not offered to
						// Transmutation.
						gemView.Hide();
						if (gem != Gem.Warpstone)
						{
							uncoveredGrays.Add(gemView);
						}
					}
				}
			}
			// Transmutation fills the hidden slots in order with leftover pairs. First come pairs
			// of each standard gem, then a standard gem plus an Echoglass, then Echoglass pairs,
			// then Warpstone pairs, then Orichalcum pairs.
			if (player.HasSkill(Skill.Transmutation) && uncoveredGrays.Count > 0)
			{
				int grayIndex = 0;
				foreach (Gem standardGem in Gems.Standard)
				{
					while (paidRemaining[standardGem] >= 2 && grayIndex < uncoveredGrays.Count)
					{
						uncoveredGrays[grayIndex++].ShowDouble(standardGem, Skill.Transmutation);
						paidRemaining[standardGem] -= 2;
					}
					if (paidRemaining[standardGem] > 0 && paidRemaining[Gem.Echoglass] > 0 && grayIndex < uncoveredGrays.Count)
					{
						uncoveredGrays[grayIndex++].ShowGems(standardGem, Gem.Echoglass, Skill.Transmutation);
						paidRemaining[standardGem]--;
						paidRemaining[Gem.Echoglass]--;
					}
					if (grayIndex >= uncoveredGrays.Count)
					{
						break;
					}
				}
				while (paidRemaining[Gem.Echoglass] >= 2 && grayIndex < uncoveredGrays.Count)
				{
					uncoveredGrays[grayIndex++].ShowDouble(Gem.Echoglass, Skill.Transmutation);
					paidRemaining[Gem.Echoglass] -= 2;
				}
				while (paidRemaining[Gem.Warpstone] >= 3 && grayIndex < uncoveredGrays.Count)
				{
					uncoveredGrays[grayIndex++].ShowDouble(Gem.Warpstone, Skill.Transmutation);
					paidRemaining[Gem.Warpstone] -= 2;
				}
				if (paidRemaining[Gem.Warpstone] >= 2 && grayIndex < uncoveredGrays.Count)
				{
					// A final Warpstone pair is spent unless the toggle is on and the cost has no
					// Warpstone. In that case the pair stays unspent and counts as an extra.
					if (this.forceUseWarpstone == null || !this.forceUseWarpstone.isOn || cost[Gem.Warpstone] > 0)
					{
						uncoveredGrays[grayIndex++].ShowDouble(Gem.Warpstone, Skill.Transmutation);
						paidRemaining[Gem.Warpstone] -= 2;
					}
					if (this.forceUseWarpstone != null)
					{
						// The toggle is offered only when the cost has no Warpstone and at least
						// two Warpstones remain at this point.
						this.forceUseWarpstone.gameObject.SetActive(cost[Gem.Warpstone] <= 0);
					}
				}
				else if (this.forceUseWarpstone != null)
				{
					this.forceUseWarpstone.gameObject.SetActive(false);
				}
				while (paidRemaining[Gem.Orichalcum] >= 2 && grayIndex < uncoveredGrays.Count)
				{
					uncoveredGrays[grayIndex++].ShowDouble(Gem.Orichalcum, Skill.Transmutation);
					paidRemaining[Gem.Orichalcum] -= 2;
				}
				// Writes the leftovers back into the caller's paid group, which UsableExtras and
				// the Decoration check read afterwards.
				paid[Gem.Warpstone] = paidRemaining[Gem.Warpstone];
				paid[Gem.Orichalcum] = paidRemaining[Gem.Orichalcum];
			}
			else if (this.forceUseWarpstone != null)
			{
				this.forceUseWarpstone.gameObject.SetActive(false);
			}
			return oblationCount;
		}

		protected GemGroup UsableExtras (System.Collections.Generic.IEnumerable<CardView> cards, GemGroup cost, GemGroup paid, GameState gs, Player player)
		{
			GemGroup extras = new GemGroup();
			if (cost[Gem.Warpstone] <= 0 && paid[Gem.Warpstone] >= 1)
			{
				extras.AddGem(Gem.Warpstone, 1);
			}
			if (player.HasSkill(Skill.Transmutation))
			{
				extras[Gem.Orichalcum] = paid[Gem.Orichalcum];
			}
			else
			{
				// Echoglass qualifies only when some standard gem appears two or more times in the
				// cost and at least one of it is paid, because only then can an Echoglass cover a
				// slot.
				bool hasRepeatedCost = false;
				foreach (Gem standardGem in Gems.Standard)
				{
					if (cost[standardGem] >= 2 && paid[standardGem] >= 1)
					{
						hasRepeatedCost = true;
						break;
					}
				}
				foreach (CardView cardView in cards)
				{
					Card card = cardView.card;
					int orichalcumCount = card.CurrentGems(gs, player).Count((Gem gem) => gem == Gem.Orichalcum);
					if (orichalcumCount > 0)
					{
						bool qualifies = false;
						foreach (Gem cardGem in card.CurrentGems(gs, player))
						{
							if ((cost[cardGem] > 0 && paid[cardGem] > 0) || cardGem == Gem.Diamond || (cardGem == Gem.Echoglass && hasRepeatedCost) || (player.HasSkill(Skill.Specialization) && cardGem == player.colorGem))
							{
								qualifies = true;
								break;
							}
						}
						if (qualifies)
						{
							// All of a qualifying card's Orichalcum counts, even when only one of
							// its other gems qualifies.
							extras[Gem.Orichalcum] = extras[Gem.Orichalcum] + orichalcumCount;
						}
					}
				}
			}
			return extras;
		}

		protected void DeleteChildren (Transform parent)
		{
			foreach (Transform transform in parent)
			{
				// Unity destroys the objects after the current update, so the old icons still sit
				// in the container for the rest of this frame.
				Object.Destroy(transform.gameObject);
			}
		}
	}
}
