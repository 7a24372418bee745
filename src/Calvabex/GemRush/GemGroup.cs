/*
 * Counts gems by type in an array indexed by the Gem value, and works out how such a group pays
 * for a cost. TryPayFor, MissingGemsWhenPayingFor and ImprovGemFor all run one helper and keep
 * different outputs: the shortfall, the leftover group or the gem Improvisation spends. The helper
 * settles Orichalcum and Warpstone directly, covers each standard gem's shortfall with Echoglass
 * and then Diamond, and lets the player's skills turn surpluses into Diamond credit.
 * AllCardsAllowed and AllowedCards test each card's current gems against the gems this group can
 * put toward them.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Calvabex.GemRush {
	[Serializable]
	public class GemGroup : IEnumerable<Gem> {
		public static readonly GemGroup Zero = new GemGroup();
		
		/// <summary>
		/// One count per gem, indexed by the Gem cast to int; every constructor sizes it to
		/// Gems.AllCount.
		/// </summary>
		private int[] counts;

		public GemGroup() {
			counts = new int[Gems.AllCount];
		}
		public GemGroup(IEnumerable<Gem> gems) {
			counts = new int[Gems.AllCount];
			AddRange(gems);
		}
		public GemGroup(params Gem[] gems) {
			counts = new int[Gems.AllCount];
			AddRange(gems);
		}
		/// <summary>
		/// Totals the gems each card currently shows for this game state and player, so the result
		/// can vary with gs and p.
		/// </summary>
		public GemGroup(IEnumerable<Card> cards, GameState gs, Player p) {
			counts = new int[Gems.AllCount];
			foreach (Card card in cards) {
				AddRange(card.CurrentGems(gs, p));
			}
		}
		/// <summary>
		/// Copies the counts element by element, so the new group does not share an array with
		/// toCopy.
		/// </summary>
		public GemGroup(GemGroup toCopy) {
			counts = new int[Gems.AllCount];
			for (int i = 0; i < Gems.AllCount; i++) {
				counts[i] = toCopy.counts[i];
			}
		}

		public void AddGem(Gem gem, int amount = 1) {
			this[gem] += amount;
		}
		public void AddRange(IEnumerable<Gem> gems) {
			foreach (var gem in gems) {
				AddGem(gem, 1);
			}
		}
		public void AddGroup(GemGroup group) {
			for (int i = 0; i < Gems.AllCount; i++) counts[i] += group.counts[i];
		}

		/// <summary>
		/// Yields each gem once per unit in ascending Gem order; a group with 2 of gem 0 and 1 of
		/// gem 3 yields 0, 0, 3.
		/// </summary>
		public IEnumerator<Gem> GetEnumerator() {
			for (int gem = 0; gem < counts.Length; gem++) {
				for (int i = 0; i < counts[gem]; i++) yield return (Gem)gem;
			}
		}
		System.Collections.IEnumerator
		  System.Collections.IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public int this[Gem gem] {
			get { return counts[(int)gem]; }
			set { counts[(int)gem] = value; }
		}
		/// <summary>
		/// Count sums units across all types, while UniqueTypes counts only the types with a
		/// positive count.
		/// </summary>
		public int Count { get { return counts.Sum(); } }
		public int UniqueTypes {
			get {
				int r = 0;
				foreach (var count in counts) {
					if (count > 0) r++;
				}
				return r;
			}
		}

		/// <summary>
		/// Compares type by type, with no substitution between gem types.
		/// </summary>
		public bool ContainsAll(GemGroup other) {
			for (int gem = 0; gem < Gems.AllCount; gem++) {
				if (counts[gem] < other.counts[gem]) return false;
			}
			return true;
		}

		/// <summary>Returns how many gems are missing when paying for a GemGroup with this one and returns any leftover gems.</summary>
		public int TryPayFor(GemGroup cost, Player player, bool forceSaveWarpstone, out GemGroup leftoverGems) {
			int _;
			return MissingGemsWhenPayingForHelper(cost, player, forceSaveWarpstone, out _, out leftoverGems);
		}

		/// <summary>Returns how many gems are missing when paying for a GemGroup with this one. player may be null to ignore special abilities.</summary>
		public int MissingGemsWhenPayingFor(GemGroup cost, Player player = null, bool forceSaveWarpstone = false) {
			int _;
			GemGroup __;
			return MissingGemsWhenPayingForHelper(cost, player, forceSaveWarpstone, out _, out __);
		}
		/// <summary>
		/// improvGem stays -1 unless Improvisation applies. leftovers receive the surplus standard
		/// gems plus the signed balances of Diamond, Echoglass, Warpstone and Orichalcum, which are
		/// negative when short.
		/// </summary>
		private int MissingGemsWhenPayingForHelper(GemGroup cost, Player player, bool forceSaveWarpstone, out int improvGem, out GemGroup leftovers) {
			improvGem = -1;
			int missing = 0;
			leftovers = new GemGroup();

			int leftEcho = this[Gem.Echoglass] - cost[Gem.Echoglass];
			int leftDia = this[Gem.Diamond] - cost[Gem.Diamond];
			int leftWarp = this[Gem.Warpstone] - cost[Gem.Warpstone];
			int leftOri = this[Gem.Orichalcum] - cost[Gem.Orichalcum];
			// Orichalcum and Warpstone shortfalls count straight away; Transmutation later
			// converts only their surplus.
			if (cost[Gem.Orichalcum] > this[Gem.Orichalcum]) missing += cost[Gem.Orichalcum] - this[Gem.Orichalcum];
			if (cost[Gem.Warpstone] > this[Gem.Warpstone]) missing += cost[Gem.Warpstone] - this[Gem.Warpstone];

			foreach (var gem in Gems.Standard) {
				int dif = cost[gem] - this[gem];
				// Echoglass covers a shortfall only for a gem the group holds at least one of, and
				// whatever stays short is charged to Diamond, which may go negative.
				if (dif > 0 && this[gem] > 0) {
					int amountSpent = Math.Min(dif, leftEcho);
					dif -= amountSpent;
					leftEcho -= amountSpent;
				}
				if (dif > 0) leftDia -= dif;

				// With Specialization, surplus of the player's color gem becomes Diamond credit
				// instead of a leftover: holding 4 against a cost of 1 adds 3 to leftDia.
				if (player != null && player.HasSkill(Skill.Specialization) && player.colorGem == gem) {
					if (dif < 0) leftDia -= dif;
				} else {
					if (dif < 0) leftovers[gem] -= dif;
				}
			}
			if (player != null && player.HasSkill(Skill.Improvisation)) {
				bool improvUsableWithSelectedGem = false;
				bool improvUsableWithAnyGem = false;
				// The first costed gem held beyond its cost becomes the Improvisation gem. Holding
				// some of a costed gem, but no more than its cost, only enables the Echoglass
				// fallback.
				foreach (var gem in Gems.Standard) {
					if (cost[gem] > 0) {
						if (this[gem] > cost[gem]) {
							improvUsableWithSelectedGem = true;
							improvGem = (int)gem;
							break;
						} else if (this[gem] > 0) {
							improvUsableWithAnyGem = true;
						}
					}
				}
				if (!improvUsableWithSelectedGem && improvUsableWithAnyGem && leftEcho > 0) {
					// Echoglass's own code is the marker that Echoglass is spent instead of a
					// selected gem. Callers of ImprovGemFor get -1 when Improvisation is not used.
					improvGem = (int)Gem.Echoglass;
					improvUsableWithSelectedGem = true;
				}
				// Using Improvisation adds one Diamond credit.
				if (improvUsableWithSelectedGem) {
					leftDia++;
				}
			}
			if (player != null && player.HasSkill(Skill.Transmutation)) {
					// Each pair of a standard leftover becomes one Diamond, and an odd one left
					// over pairs with one Echoglass. With leftover 3 and leftEcho 1, the pair
					// gives 1 Diamond and the Echoglass gives 1 more, leaving 0 and 0.
					foreach (var gem in Gems.Standard) {
						leftDia += leftovers[gem] / 2;
						leftovers[gem] = leftovers[gem] % 2;
						if (leftovers[gem] > 0 && leftEcho > 0) {
							leftDia += 1;
							leftEcho--;
							leftovers[gem]--;
						}
					}
					leftDia += leftEcho / 2;
					leftEcho %= 2;
					{
						// Keeps at least one Warpstone back. With leftWarp 5, (5-1)/2 = 2 converts
						// 4, leaving 1. With leftWarp 1 or less (short of Warpstone) this is 0.
						int amountUsed = Math.Max(0, (leftWarp - 1) / 2);
						leftWarp -= amountUsed * 2;
						leftDia += amountUsed;
						// The last Warpstone pair is spent only while Diamond is still short and
						// forceSaveWarpstone is false.
						if (leftDia < 0 && leftWarp >= 2 && forceSaveWarpstone == false) {
							leftDia += 1;
							leftWarp -= 2;
						}

						// Orichalcum converts only as far as it covers the Diamond deficit:
						// leftOri 6 with leftDia -2 converts 4, leaving 2.
						amountUsed = Math.Max(0, Math.Min(leftOri / 2, -leftDia));
						leftOri -= amountUsed * 2;
						leftDia += amountUsed;
					}
			}
			// Echoglass and Diamond deficits join the Orichalcum and Warpstone shortfalls counted
			// earlier.
			if (leftEcho < 0) missing -= leftEcho;
			if (leftDia < 0) missing -= leftDia;
			leftovers[Gem.Diamond] = leftDia;
			leftovers[Gem.Echoglass] = leftEcho;
			leftovers[Gem.Warpstone] = leftWarp;
			leftovers[Gem.Orichalcum] = leftOri;
			return missing;
		}

		/// <summary>
		/// Runs the full payment calculation only to report which gem Improvisation would spend, or
		/// -1.
		/// </summary>
		public int ImprovGemFor(GemGroup cost, Player player, bool forceSaveWarpstone = false) {
			int improvGem;
			GemGroup __;
			MissingGemsWhenPayingForHelper(cost, player, forceSaveWarpstone, out improvGem, out __);
			return improvGem;
		}

		/// <summary>
		/// True when every card shows at least one gem this group can spend toward it. Any nonempty
		/// group passes when the player has Transmutation.
		/// </summary>
		public bool AllCardsAllowed(IEnumerable<Card> cards, GameState gs, Player p, bool warpUsable = true) {
			if (p.HasSkill(Skill.Transmutation) && Count > 0) return true;
			GemGroup totalGems = new GemGroup(cards, gs, p);
			// Echoglass counts as usable when the group holds 2 or more of a gem the cards show,
			// or when a skill allows it. Diamond counts as usable when the group holds any
			// standard gem or Diamond.
			bool echoUsable = false;
			bool diamondUsable = false;
			int distinctStandard = 0;
			int standardUsed = 0;
			foreach (var gem in Gems.Standard) {
				if (this[gem] > 0) {
					standardUsed += Math.Min(this[gem], totalGems[gem]);
					distinctStandard++;
					diamondUsable = true;
					if (this[gem] >= 2 && totalGems[gem] >= 1) {
						echoUsable = true;
					}
				}
			}
			if (this[Gem.Diamond] > 0) {
				distinctStandard++;
				diamondUsable = true;
			}
			if (p.HasSkill(Skill.Transmutation)) {
				echoUsable = true;
			} else if (distinctStandard >= 2 && p.HasSkill(Skill.Improvisation) && standardUsed > 0) {
				echoUsable = true;
			}
			foreach (var card in cards) {
				bool usable = false;
				foreach (var g in card.CurrentGems(gs, p)) {
					if (this[g] > 0 || (g == Gem.Echoglass && echoUsable) || (g == Gem.Diamond && diamondUsable) || (g == Gem.Warpstone && warpUsable) || (p != null && p.HasSkill(Skill.Specialization) && g == p.colorGem && diamondUsable)) {
						usable = true;
						break;
					}
				}
				// Returns false at the first card with no usable gem.
				if (!usable) return false;
			}
			return true;
		}
		/// <summary>
		/// Lazily yields the cards that pass the per-card test. Unlike AllCardsAllowed,
		/// distinctStandard counts only standard gems here, and the Improvisation case does not
		/// require the cards to show a held gem.
		/// </summary>
		public IEnumerable<Card> AllowedCards(IEnumerable<Card> cards, GameState gs, Player p, bool warpUsable = true) {
			if (p.HasSkill(Skill.Transmutation) && Count > 0) {
				foreach (var card in cards) yield return card;
				yield break;
			}

			GemGroup totalGems = new GemGroup(cards, gs, p);
			bool echoUsable = false;
			bool diamondUsable = false;
			int distinctStandard = 0;
			foreach (var gem in Gems.Standard) {
				if (this[gem] > 0) {
					distinctStandard++;
					diamondUsable = true;
				}
				if (this[gem] >= 2 && totalGems[gem] >= 1) {
					echoUsable = true;
				}
			}
			if (this[Gem.Diamond] > 0) {
				diamondUsable = true;
			}
			if (p.HasSkill(Skill.Transmutation)) {
				echoUsable = true;
			} else if (distinctStandard >= 2 && p.HasSkill(Skill.Improvisation)) {
				echoUsable = true;
			}
			foreach (var card in cards) {
				bool usable = false;
				foreach (var g in card.CurrentGems(gs, p)) {
					if (this[g] > 0 || (g == Gem.Echoglass && echoUsable) || (g == Gem.Diamond && diamondUsable) || (g == Gem.Warpstone && warpUsable) || (p != null && p.HasSkill(Skill.Specialization) && g == p.colorGem && diamondUsable)) {
						usable = true;
						break;
					}
				}
				if (usable) yield return card;
			}
		}

		public override string ToString() {
			return Gems.Abbreviate(this);
		}
		/// <summary>
		/// Lists the nonzero counts in Gem order, each as the count followed by its abbreviation,
		/// comma-separated inside parentheses; an empty group gives "()".
		/// </summary>
		public string TotalsString() {
			var result = new System.Text.StringBuilder();
			result.Append("(");
			int used = 0;
			for (int gem = 0; gem < counts.Length; gem++) {
				if (counts[gem] > 0) {
					used++;
					if (used > 1) result.Append(", ");
					result.Append(counts[gem]);
					result.Append(Gems.Abbrev((Gem)gem));
				}
			}
			result.Append(")");			
			return result.ToString();
		}
	}
}
