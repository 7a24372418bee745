using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush.AI
{
	/// <summary>
	/// Looks one decision ahead. It forms the plans open to the current player in the current phase,
	/// each a few orders ending in one that moves the game on (a payment, a room's ability, the end of
	/// the turn, an ability's choice), rates them with the settings below plus noise, and hands back
	/// the best plan that a copy of the state accepts in full. The live state is never changed.
	/// Ratings count a point as 100; a card is worth targetPointsPerTurn / 6 points, by its gems.
	/// </summary>
	public class ShortBot<TPlan> : IBot where TPlan : Plan, new()
	{
		protected const float pointValue = 100f;
		const float moveValue = 15f;
		const int maxChoices = 400;

		// Difficulty: each plan gets up to noiseLevel added at random (averaged over noiseLayers draws).
		public float noiseLevel = 100f;
		public int noiseLayers = 1;
		public float targetPointsPerTurn = 2f;
		// Rush: up to this much more noise while ahead of everyone (in full at 5 points ahead).
		public float banding = 0f;
		// Taken off plans that end the turn (an Action room, or ending it at once).
		public float actionPenalty = 0f;
		public bool usePatience = true;         // use Patience Vein rooms
		public bool countCards = true;          // predict draws from the unseen cards, not the whole deck
		public bool considerSpareMove = true;   // value the movement a plan leaves (ending the turn leaves none)
		public bool considerSpareCards = true;  // cards beyond the hand limit are worth less
		public bool considerCardsSpent = true;  // value the cards a plan gives up
		public bool rotateForDoors = true;      // new rooms: doors into open space
		public bool rotateForDoorType = true;   //   ... worth many points
		public bool rotateForHand = true;       //   ... that the hand can pay for
		public bool rotateForSkills = true;     //   ... that cost the player's colour
		public bool useAdvancedPathing = true;  // warp to rooms out of reach to use them
		public bool useMysticElevator = false;  // use Mystic Elevator rooms and move them
		public bool verbose = false;

		protected readonly IRand rand;
		protected readonly int drawTrials;
		volatile bool thinking;
		List<Order> preferredMoves = new List<Order>();

		// The think under way: the copy plans are formed on, its current player, the random numbers.
		protected GameState sim;
		protected Player me;
		protected IRand thinkRand;
		List<Card> unseen;
		List<Door> openDoors;

		public ShortBot(IRand rand, int drawTrials)
		{
			this.rand = rand;
			this.drawTrials = Math.Max(1, drawTrials);
		}

		public bool Thinking => thinking;

		public IEnumerable<Order> PreferredMoves => preferredMoves;

		public void BeginThink(GameState gs, int seed, Action<IBot> onFinished)
		{
			thinking = true;
			try
			{
				thinkRand = seed == 0 ? rand : new SysIRand(new Random(seed));
				preferredMoves = Think(gs);
				onFinished?.Invoke(this);
			}
			finally
			{
				thinking = false;
			}
		}

		List<Order> Think(GameState live)
		{
			if (live.gameIsOver || live.players.Count == 0) return new List<Order>();
			sim = live.Copy();
			me = sim.CurrentPlayer;
			unseen = null;
			openDoors = null;
			List<TPlan> plans = FormPlans();
			foreach (TPlan plan in plans)
			{
				plan.rating = Rate(plan);
				plan.noise = Noise();
			}
			plans.Sort((a, b) => (b.rating + b.noise).CompareTo(a.rating + a.noise));
			foreach (TPlan plan in plans)
			{
				GameState trial = live.Copy();
				if (plan.orders.All(order => trial.DoOrder(order) == OrderLegality.Legal))
				{
					if (verbose)
					{
						UnityEngine.Debug.Log("Bot for player " + me.playerNum + " chose " + string.Join(" ", plan.orders) + " (rating " + plan.rating
							+ ", noise " + plan.noise + ") from " + plans.Count + " plans");
					}
					return new List<Order>(plan.orders);
				}
			}
			return new List<Order>();
		}

		#region Forming plans

		protected TPlan NewPlan(params Order[] orders)
		{
			TPlan plan = new TPlan();
			plan.orders.AddRange(orders);
			return plan;
		}

		// A plan of one order choosing cards, giving them up (sign -1) or taking them (sign 1).
		TPlan CardPlan(OrderType type, IEnumerable<Card> cards, float sign)
		{
			TPlan plan = NewPlan(new Order(type, cards.Select(card => card.id)));
			plan.cardIDsNeeded.AddRange(plan.orders[0].args);
			plan.cardsDelta = sign * cards.Sum(card => CardWeight(card));
			return plan;
		}

		bool Legal(TPlan plan)
		{
			return sim.CanDoOrder(plan.orders[0]) == OrderLegality.Legal;
		}

		List<TPlan> FormPlans()
		{
			if (sim.subseq != null) return AbilityPlans();
			switch (sim.Phase)
			{
				case TurnPhase.Skill:
					TPlan use = NewPlan(new Order(OrderType.Confirm));
					use.cardsDelta = 0.3f; // draw one, then discard one: a better hand
					return new List<TPlan> { use, NewPlan(new Order(OrderType.Cancel)) };
				case TurnPhase.Discard:
					return me.hand.SubsequencesOfLength(me.hand.Count - me.CurrentHandLimit).Take(maxChoices).Select(cards => {
						TPlan plan = CardPlan(OrderType.ChooseCard, cards, -1);
						plan.rating = pointValue * HandPoints(me.hand.Except(cards)) / 2;
						return plan;
					}).ToList();
				case TurnPhase.Move:
					return MovePlans();
				case TurnPhase.Build:
					List<TPlan> payments = PaymentPlans();
					payments.Add(NewPlan(new Order(OrderType.Cancel)));
					return payments;
				case TurnPhase.Burn:
					// Burning from the deck costs nobody a card.
					return new List<TPlan> { NewPlan(new Order(OrderType.ChooseCard)) };
			}
			return new List<TPlan>();
		}

		/// <summary>
		/// For each room: get there (walk, or warp if it is out of reach), then build from it, use it,
		/// or end the turn in it.
		/// </summary>
		List<TPlan> MovePlans()
		{
			var plans = new List<TPlan>();
			bool canWarp = WarpCards().Any();
			foreach (KeyValuePair<Loc, IRoom> kvp in sim.map.ToList())
			{
				Loc loc = kvp.Key;
				IRoom room = kvp.Value;
				int dist = room.distFromPlayer;
				if (sim.DoOrder(Order.ToLoc(loc)) != OrderLegality.Legal) continue;
				var ends = new List<TPlan>();
				OrderLegality useLegality = sim.CanDoOrder(Order.UseRoom);
				bool warpToUse = useAdvancedPathing && canWarp && (dist < 0 || useLegality == OrderLegality.MovementInsufficient);
				TPlan use = useLegality == OrderLegality.Legal || warpToUse ? UseRoomPlan(room) : null;
				if (dist >= 0)
				{
					TPlan go = NewPlan(Order.ToLoc(loc));
					go.loc = loc;
					go.movesDelta = -dist;
					if (dist < sim.movesRemaining || canWarp) ends.AddRange(BuildPlans(dist));
					if (sim.CanDoOrder(Order.DefaultAction) == OrderLegality.Legal)
					{
						TPlan stay = NewPlan(Order.DefaultAction);
						stay.rating = PlaceValue(loc, room) - actionPenalty;
						stay.movesDelta = dist - sim.movesRemaining;
						ends.Add(stay);
					}
					if (use != null && useLegality == OrderLegality.Legal) ends.Add(use);
					plans.AddRange(Plan.LegalCombos(go.Yield(), ends).Cast<TPlan>());
				}
				if (use != null && warpToUse)
				{
					var warps = WarpCards().Select(card => {
						TPlan warp = NewPlan(Order.ToLoc(loc), new Order(OrderType.Warp, card.id));
						warp.cardIDsNeeded.Add(card.id);
						warp.cardsDelta = -CardWeight(card);
						warp.loc = loc;
						return warp;
					}).ToList();
					plans.AddRange(Plan.LegalCombos(warps, use.Yield()).Cast<TPlan>());
				}
			}
			return plans;
		}

		IEnumerable<Card> WarpCards()
		{
			return me.hand.Where(card => card.CurrentGems(sim, me).Contains(Gem.Warpstone));
		}

		/// <summary>
		/// Each door of the chosen room that can be built through, with each way to pay for it.
		/// </summary>
		List<TPlan> BuildPlans(int dist)
		{
			var plans = new List<TPlan>();
			foreach (Direction dir in EnumUtil.GetValues<Direction>())
			{
				Order build = Order.BuildInDir(dir);
				if (sim.DoOrder(build) != OrderLegality.Legal) continue;
				foreach (TPlan pay in PaymentPlans())
				{
					pay.orders.Insert(0, build);
					pay.dir = dir;
					// A payment that makes the trip free gives back the walk there.
					if (pay.movesDelta == 0) pay.movesDelta = dist;
					plans.Add(pay);
				}
				sim.DoOrder(new Order(OrderType.Cancel));
			}
			return plans;
		}

		/// <summary>
		/// In the Build phase: every set of cards that pays for the door being built.
		/// </summary>
		List<TPlan> PaymentPlans()
		{
			var plans = new List<TPlan>();
			Door door = sim.DoorBeingBuilt;
			GemGroup cost = new GemGroup(door.cost);
			cost.AddGem(Gem.Warpstone);
			List<Card> usable = cost.AllowedCards(me.hand, sim, me).ToList();
			for (int size = 0; size <= Math.Min(usable.Count, door.cost.Count + 1); size++)
			{
				foreach (IEnumerable<Card> cards in usable.SubsequencesOfLength(size).Take(maxChoices))
				{
					// Keeping a Warpstone back makes the trip to the door free.
					TPlan plan = CardPlan(OrderType.ConstructWithWarpstone, cards, -1);
					bool warped = cards.Any(card => card.CurrentGems(sim, me).Contains(Gem.Warpstone)) && Legal(plan);
					if (!warped)
					{
						plan.orders[0] = new Order(OrderType.ChooseCard, plan.orders[0].args);
						if (!Legal(plan)) continue;
					}
					bool farAway = sim.TentativeRoom.distFromPlayer + 1 > sim.movesRemaining;
					plan.movesDelta = warped || farAway ? 0 : -1;
					GemGroup paid = new GemGroup(cards, sim, me);
					plan.pointsDelta = door.points + Math.Max(0, paid[Gem.Orichalcum] - door.cost[Gem.Orichalcum]);
					// Oblation pays the missing gems with points.
					if (me.HasSkill(Skill.Oblation)) plan.pointsDelta -= paid.MissingGemsWhenPayingFor(door.cost, me, warped);
					plans.Add(plan);
				}
			}
			return plans;
		}

		TPlan UseRoomPlan(IRoom room)
		{
			Subsequence ability = room.Tile.ability;
			if (ability == null) return null;
			TPlan plan = NewPlan(Order.UseRoom);
			if (!RateAbility(plan, ability, true)) return null;
			if (room.Tile.abilityCost == ActionCost.Move) plan.movesDelta -= 1;
			if (room.Tile.abilityCost == ActionCost.Action)
			{
				plan.rating -= actionPenalty;
				plan.movesDelta -= sim.movesRemaining - Math.Max(0, room.distFromPlayer);
			}
			return plan;
		}

		/// <summary>
		/// Adds what an ability is likely to bring to the plan. False if it would bring nothing: no
		/// card to discard for it, or a kind of room the settings leave alone.
		/// </summary>
		protected bool RateAbility(TPlan plan, Subsequence ability, bool mayCopy)
		{
			if (ability.discard != DiscardType.None && ability.discard != DiscardType.AnyAmount)
			{
				List<Card> able = me.hand.Where(card => Discardable(card, ability.discard)).ToList();
				if (ability.discard == DiscardType.All) plan.cardsDelta -= able.Sum(card => CardWeight(card));
				else if (able.Count == 0) return false;
				else plan.cardsDelta -= able.Min(card => CardWeight(card));
			}
			switch (ability.drawType)
			{
				case SubseqType.PatienceVein:
					if (!usePatience) return false;
					plan.rating += pointValue / 2;
					break;
				case SubseqType.MysticElevator:
					if (!useMysticElevator) return false;
					plan.rating += 40;
					break;
				case SubseqType.RefillMovement:
					plan.movesDelta += Math.Max(0, ability.drawAmount - sim.movesRemaining);
					break;
				case SubseqType.CopyAbility:
					if (!mayCopy) return false;
					TPlan best = CopyPlans().OrderByDescending(copy => Rate(copy)).FirstOrDefault();
					if (best == null) return false;
					plan.rating += Rate(best);
					break;
				case SubseqType.SwapPlaces:
				case SubseqType.Portal:
				case SubseqType.MineCart:
				case SubseqType.ReorderTiles:
					plan.rating += 20;
					break;
				case SubseqType.DestroyRoom:
					break;
				default:
					RateDraws(plan, ability);
					break;
			}
			if (ability.points == PointEffect.PerRawHope)
			{
				List<Card> hope = HopeCards().ToList();
				plan.pointsDelta += HopePoints(hope);
				plan.cardsDelta -= hope.Sum(card => CardWeight(card));
			}
			else
			{
				plan.pointsDelta += (int)ability.points;
			}
			if (ability.chain != null) RateAbility(plan, ability.chain, false);
			return true;
		}

		/// <summary>
		/// Adds the cards an ability's draw is likely to keep, from drawTrials sampled draws.
		/// </summary>
		protected virtual void RateDraws(TPlan plan, Subsequence ability)
		{
			float kept = 0;
			for (int i = 0; i < drawTrials; i++)
			{
				kept += SampleDrawFor(ability).Count;
			}
			plan.cardsDelta += kept / drawTrials;
		}

		/// <summary>
		/// One way the ability's draw could come out, from the cards this player hasn't seen (or the
		/// whole deck, without countCards). Gems to be named are named at random.
		/// </summary>
		protected SampleDraw SampleDrawFor(Subsequence ability)
		{
			if (unseen == null) unseen = UnseenCards();
			int amount = DrawAmount(ability);
			Gem[] named = sim.namedGems;
			if (ability.gemsToName > 0) sim.namedGems = Gems.All.SelectRandom(thinkRand, ability.gemsToName);
			Subsequence.CardFilter keeps = ability.criteria ?? ((card, gs) => false);
			try
			{
				switch (ability.drawType)
				{
					case SubseqType.FromDiscard:
						return SampleDraw.All(Enumerable.Reverse(sim.gemDiscard).Take(amount));
					case SubseqType.Dig:
					case SubseqType.NameDig:
						return SampleDraw.All(unseen.Where(card => keeps(card, sim)).SelectRandom(thinkRand, amount));
					case SubseqType.DigChoose:
						return SampleDraw.Pick(unseen.Where(card => keeps(card, sim)).SelectRandom(thinkRand, amount), ability.selectAmount);
					case SubseqType.ChooseName:
						return SampleDraw.Pick(unseen.SelectRandom(thinkRand, amount), SampleDraw.specialPickChooseName);
					case SubseqType.Simple:
						return SampleDraw.All(unseen.SelectRandom(thinkRand, amount));
					default:
						// Choose and Rule: the cards meeting the criteria are kept, and selectAmount more picked.
						Card[] drawn = unseen.SelectRandom(thinkRand, amount);
						SampleDraw sample = SampleDraw.Pick(drawn.Where(card => !keeps(card, sim)), ability.selectAmount);
						sample.autoCards.AddRange(drawn.Where(card => keeps(card, sim)));
						return sample;
				}
			}
			finally
			{
				sim.namedGems = named;
			}
		}

		int DrawAmount(Subsequence ability)
		{
			switch (ability.specialDraw)
			{
				case SpecialDrawAmount.DrawUpTo:
					return Math.Max(0, ability.drawAmount - me.hand.Count);
				case SpecialDrawAmount.AmountDiscarded:
					return ability.drawAmount + 1;
				case SpecialDrawAmount.AmountInHand:
					return ability.drawAmount + me.hand.Count;
				case SpecialDrawAmount.PlayersAheadInScore:
					return ability.drawAmount + sim.players.Count(player => player.score > me.score);
			}
			return ability.drawAmount;
		}

		List<Card> UnseenCards()
		{
			if (!countCards) return Cards.deck;
			var seen = new HashSet<Card>(me.hand.Concat(sim.gemDiscard).Concat(sim.gemBurned).Concat(sim.gemFound));
			// Crisis hands are played face up.
			if (sim.mode == GameMode.Crisis) seen.UnionWith(sim.players.SelectMany(player => player.hand));
			return Cards.deck.Where(card => !seen.Contains(card)).ToList();
		}

		/// <summary>
		/// The choices inside a room's ability (or the new room's rotation), by its phase.
		/// </summary>
		List<TPlan> AbilityPlans()
		{
			Subsequence sub = sim.subseq;
			var plans = new List<TPlan>();
			switch (sim.subseqPhase)
			{
				case SubseqPhase.Discard:
					plans = AbilityDiscardPlans(sub);
					break;
				case SubseqPhase.Name:
					plans = NamePlans(sub);
					break;
				case SubseqPhase.ConfirmDraw:
					plans.Add(NewPlan(new Order(OrderType.ChooseCard)));
					break;
				case SubseqPhase.Choose:
					if (sub.drawType == SubseqType.BuildRoom)
					{
						Loc site = sim.Phase == TurnPhase.SetupMap ? sim.startingLocation : sim.map.GoThrough(sim.tentativeMove, sim.buildDirection).Value.loc;
						plans = RotationPlans(site, false);
					}
					else if (sub.drawType == SubseqType.ReorderTiles)
					{
						// The best rooms on top.
						plans.Add(NewPlan(new Order(OrderType.ChooseCard, sim.tilesFound
							.OrderByDescending(tile => tile.doors.Sum(door => door.points) + (tile.ability != null ? 2 : 0)).Select(tile => tile.id))));
					}
					else
					{
						bool all = sub.criteria == null || sub.drawType == SubseqType.DigChoose;
						List<Card> pickable = sim.gemFound.Where(card => all || !sub.criteria(card, sim)).ToList();
						plans = pickable.SubsequencesOfLength(Math.Min(sub.selectAmount, pickable.Count)).Take(maxChoices).Select(cards => {
							TPlan plan = CardPlan(OrderType.ChooseCard, cards, 1);
							plan.rating = pointValue * HandPoints(me.hand.Concat(cards)) / 2;
							return plan;
						}).ToList();
					}
					break;
				case SubseqPhase.MysticElevator:
					plans = RotationPlans(me.Loc, true);
					break;
				case SubseqPhase.Warp:
					foreach (KeyValuePair<Loc, IRoom> kvp in sim.map)
					{
						TPlan plan = NewPlan(Order.ToLoc(kvp.Key));
						plan.rating = PlaceValue(kvp.Key, kvp.Value);
						plans.Add(plan);
					}
					break;
				case SubseqPhase.Destroy:
					foreach (KeyValuePair<Loc, IRoom> kvp in sim.map)
					{
						TPlan plan = NewPlan(Order.ToLoc(kvp.Key));
						plan.rating = -40;
						plans.Add(plan);
					}
					plans.Add(NewPlan(new Order(OrderType.Cancel)));
					break;
				case SubseqPhase.CopyAbility:
					plans = CopyPlans();
					break;
				case SubseqPhase.Swap:
					foreach (Player player in sim.players)
					{
						TPlan plan = NewPlan(new Order(OrderType.ChoosePlayer, player.playerNum));
						plan.rating = PlaceValue(player.Loc, sim.map[player.Loc]);
						plans.Add(plan);
					}
					break;
			}
			plans = plans.Where(Legal).ToList();
			// Only when nothing else is open: giving up may leave the room to be used again.
			if (plans.Count == 0 && sub.drawType != SubseqType.BuildRoom)
			{
				plans.Add(NewPlan(new Order(OrderType.Cancel)));
			}
			return plans;
		}

		List<TPlan> AbilityDiscardPlans(Subsequence sub)
		{
			List<Card> able = me.hand.Where(card => Discardable(card, sub.discard)).ToList();
			IEnumerable<IEnumerable<Card>> choices;
			if (sub.discard == DiscardType.All)
			{
				choices = able.Yield();
			}
			else if (sub.discard == DiscardType.AnyAmount)
			{
				choices = able.SubsequencesOfLength(0).Concat(able.SubsequencesOfLength(1)).Concat(HopeCards().Yield());
			}
			else
			{
				choices = able.SubsequencesOfLength(1);
			}
			var plans = new List<TPlan>();
			foreach (IEnumerable<Card> cards in choices)
			{
				TPlan plan = CardPlan(OrderType.ChooseCard, cards, -1);
				if (sub.points == PointEffect.PerRawHope) plan.pointsDelta = HopePoints(cards);
				if (sub.specialDraw == SpecialDrawAmount.AmountDiscarded) plan.cardsDelta += cards.Count();
				plans.Add(plan);
			}
			return plans;
		}

		/// <summary>
		/// Names chosen by how many cards they would keep: of the cards already revealed, or the
		/// share of the unseen cards for a draw still to come.
		/// </summary>
		List<TPlan> NamePlans(Subsequence sub)
		{
			var plans = new List<TPlan>();
			Gem[] named = sim.namedGems;
			if (unseen == null) unseen = UnseenCards();
			bool drawn = sub.drawType == SubseqType.ChooseName;
			foreach (IEnumerable<Gem> gems in Gems.All.SubsequencesOfLength(sub.gemsToName))
			{
				sim.namedGems = gems.ToArray();
				TPlan plan = NewPlan(new Order(OrderType.NameGems, sim.namedGems.Select(gem => (int)gem)));
				if (sub.criteria != null)
				{
					IEnumerable<Card> pool = drawn ? sim.gemFound : unseen;
					float kept = pool.Count(card => sub.criteria(card, sim));
					plan.cardsDelta = drawn ? kept : kept * Math.Max(1, DrawAmount(sub)) / Math.Max(1, unseen.Count);
				}
				plans.Add(plan);
			}
			sim.namedGems = named;
			return plans;
		}

		/// <summary>
		/// The rooms whose ability may be copied (someone stands there), rated as if used.
		/// </summary>
		List<TPlan> CopyPlans()
		{
			var plans = new List<TPlan>();
			foreach (Loc loc in sim.players.Select(player => player.Loc).Distinct())
			{
				IRoom room = sim.map[loc];
				TPlan plan = NewPlan(Order.ToLoc(loc));
				if (room != null && room.Tile.ability != null && RateAbility(plan, room.Tile.ability, false)) plans.Add(plan);
			}
			return plans;
		}

		/// <summary>
		/// The new room's rotations (or the Mystic Elevator's, also at each free site it may move
		/// to), rated by where its doors lead.
		/// </summary>
		List<TPlan> RotationPlans(Loc here, bool elevator)
		{
			var plans = new List<TPlan>();
			RoomTile tile = sim.tilesFound[0];
			var sites = new List<Loc> { here };
			if (elevator && useMysticElevator) sites.AddRange(sim.map.AllBuildSites().Where(site => site != here));
			foreach (Loc site in sites)
			{
				for (int rotation = 0; rotation < 4; rotation++)
				{
					Room room = new Room(tile, rotation);
					if (elevator && !EnumUtil.GetValues<Direction>().Any(dir => room.GetDoor(dir) != null && sim.map.HasEntranceFrom(site, dir))) continue;
					TPlan plan = site == here ? NewPlan(Order.RotateTile(rotation)) : NewPlan(Order.ToLoc(site), Order.RotateTile(rotation));
					plan.rating = DoorsValue(site, room);
					plans.Add(plan);
				}
			}
			return plans;
		}

		#endregion

		#region Rating

		protected virtual float Rate(TPlan plan)
		{
			float cards = plan.cardsDelta;
			if (cards < 0 && !considerCardsSpent) cards = 0;
			if (cards > 0 && considerSpareCards)
			{
				float room = Math.Max(0, (me.patience ? 99 : me.MaxHandSize) + 1 - me.hand.Count);
				if (cards > room) cards = room + (cards - room) / 4;
			}
			float rating = plan.rating + pointValue * plan.pointsDelta + CardValue * cards;
			if (considerSpareMove) rating += moveValue * plan.movesDelta;
			return rating;
		}

		protected float CardValue => pointValue * targetPointsPerTurn / 6f;

		float Noise()
		{
			float level = noiseLevel;
			if (sim.mode == GameMode.Rush && sim.players.Count > 1)
			{
				int lead = me.score - sim.players.Where(player => player != me).Max(player => player.score);
				level += banding * Math.Max(0, Math.Min(1, lead / 5f));
			}
			float sum = 0;
			int layers = Math.Max(1, noiseLayers);
			for (int i = 0; i < layers; i++)
			{
				sum += thinkRand.RandFloat(0, level);
			}
			return sum / layers;
		}

		/// <summary>
		/// A card's worth relative to an average one: more gems, and special gems, are worth more.
		/// </summary>
		protected float CardWeight(Card card)
		{
			float weight = 0.6f;
			foreach (Gem gem in card.CurrentGems(sim, me))
			{
				weight += gem.IsStandard() ? 0.25f : 0.4f;
			}
			return weight;
		}

		/// <summary>
		/// Where to end a turn: a room with an ability, with doors into open space.
		/// </summary>
		float PlaceValue(Loc loc, IRoom room)
		{
			if (room == null) return 0;
			float value = room.Tile.ability != null ? 10 : 0;
			foreach (Direction dir in EnumUtil.GetValues<Direction>())
			{
				Loc? site = room.GetDoor(dir) == null ? null : sim.map.GoFrom(loc, dir);
				if (site != null && sim.map[site.Value] == null) value += 15;
			}
			return value;
		}

		/// <summary>
		/// A room placed at site: its doors into open space, rated as the rotate settings say.
		/// </summary>
		float DoorsValue(Loc site, IRoom room)
		{
			float value = 0;
			GemGroup hand = new GemGroup(me.hand, sim, me);
			foreach (Direction dir in EnumUtil.GetValues<Direction>())
			{
				Door door = room.GetDoor(dir);
				LocAndFacing? there = door == null ? null : sim.map.GoThrough(site, dir, false);
				if (there == null || sim.map[there.Value.loc] != null) continue;
				if (rotateForDoors) value += 20;
				if (rotateForDoorType) value += 5 * door.points;
				if (rotateForHand && hand.MissingGemsWhenPayingFor(door.cost, me) == 0) value += 25;
				if (rotateForSkills && door.cost[me.colorGem] > 0) value += 10;
			}
			return value;
		}

		/// <summary>
		/// The points the cards go toward: the most of any door into open space within this turn's
		/// reach, half of it for the share of its gems they pay, all of it if they pay it all.
		/// </summary>
		protected float HandPoints(IEnumerable<Card> cards)
		{
			if (openDoors == null)
			{
				openDoors = new List<Door>();
				foreach (KeyValuePair<Loc, IRoom> kvp in sim.map)
				{
					if (kvp.Value.distFromPlayer < 0 || kvp.Value.distFromPlayer >= sim.movesRemaining) continue;
					foreach (Direction dir in EnumUtil.GetValues<Direction>())
					{
						Door door = kvp.Value.GetDoor(dir);
						Loc? site = door == null ? null : sim.map.GoFrom(kvp.Key, dir);
						if (site != null && sim.map[site.Value] == null) openDoors.Add(door);
					}
				}
			}
			GemGroup gems = new GemGroup(cards, sim, me);
			float best = 0;
			foreach (Door door in openDoors)
			{
				int cost = door.cost.Count;
				int missing = gems.MissingGemsWhenPayingFor(door.cost, me);
				best = Math.Max(best, missing == 0 ? door.points : door.points * (cost - missing) / (2f * cost));
			}
			return best;
		}

		static bool Discardable(Card card, DiscardType discard)
		{
			switch (discard)
			{
				case DiscardType.One:
				case DiscardType.AnyAmount:
				case DiscardType.All:
					return true;
				case DiscardType.OrichalcumOrDiamond:
					return card.gems.Contains(Gem.Diamond) || card.gems.Contains(Gem.Orichalcum);
				default:
					Gem gem = (Gem)discard;
					return card.gems.Contains(gem) || (gem.IsStandard() && card.gems.Contains(Gem.Diamond));
			}
		}

		// Hope Refinery: the cards worth discarding for points.
		IEnumerable<Card> HopeCards()
		{
			return me.hand.Where(card => card.gems.Contains(Gem.RawHope) || card.gems.Contains(Gem.Diamond) || card.gems.Contains(Gem.Echoglass));
		}

		static int HopePoints(IEnumerable<Card> cards)
		{
			List<Gem> gems = cards.SelectMany(card => card.gems).ToList();
			int hope = gems.Count(gem => gem == Gem.RawHope);
			return hope + (hope > 0 ? gems.Count(gem => gem == Gem.Echoglass) : 0) + gems.Count(gem => gem == Gem.Diamond);
		}

		#endregion
	}
}
