/*
 * Runs one multi-step card or tile effect as a small state machine. The current step lives in
 * gs.subseqPhase, while the effect's settings stay in this object's fields. Start resets
 * per-effect state and picks the first phase, DoOrder routes each player order to a handler for
 * that phase, and AutoAdvance runs the steps that need no input. Handlers check legality first and
 * return an OrderLegality code, apply changes only when onlyCheckLegality is false, and mostly
 * move the phase toward PointsAndChain. There points are awarded and any chained effect is
 * started. InventDraw builds the random draw order that ProcessDraw, ProcessDrawTiles or
 * ProcessDrawSkills then consume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush {

public class Subsequence{

    /// <summary>
    /// Predicate over a card and the game state. Dig draws count only cards that match it,
    /// ConfirmDraw discards cards that fail it, and KeepCards keeps matching cards without a pick.
    /// </summary>
    public delegate bool CardFilter(Card card, GameState gs);

    /// <summary>
    /// Decides the first phase through FirstPhase and how drawing, choosing and building behave in
    /// every later step.
    /// </summary>
    public SubseqType drawType;
    /// <summary>
    /// Base count that DesiredDrawAmount adjusts by specialDraw and Divination; for Refill it is
    /// instead the minimum number of moves left.
    /// </summary>
    public int drawAmount;
    public SpecialDrawAmount specialDraw;
    /// <summary>
    /// How many revealed cards KeepCards lets the player keep; when criteria applies, only picks
    /// among non-matching cards count against it.
    /// </summary>
    public int selectAmount;
    public CardFilter criteria;
	/// <summary>
	/// Exact number of distinct gem codes that a final NameGems order must contain; considering
	/// orders are not held to it.
	/// </summary>
	public int gemsToName;
    public DiscardType discard;
    /// <summary>
    /// Read in the PointsAndChain step to decide how many points the current player gains.
    /// </summary>
    public PointEffect points;
    /// <summary>
    /// Effect started after this one's PointsAndChain step; when null, the subsequence ends in Done
    /// instead.
    /// </summary>
    public Subsequence chain;

    /// <summary>
    /// specialDraw, gemsToName, points and chain are not set here, so they keep their default
    /// values unless assigned after construction.
    /// </summary>
    public Subsequence(SubseqType type, int drawAmount = 0, int selectAmount = 0, CardFilter criteria = null, DiscardType discard = DiscardType.None) {
        this.drawType = type;
        this.drawAmount = drawAmount;
        this.selectAmount = selectAmount;
        this.criteria = criteria;
        this.discard = discard;
    }

    /// <summary>
    /// Phase entered once any discard cost is paid; types not listed start in Draw. NameDig and
    /// NameRule begin by naming gems, and NameGems then moves them on to Draw.
    /// </summary>
    public SubseqPhase FirstPhase {
        get {
            switch (drawType) {
                case SubseqType.SwapPlaces:
                return SubseqPhase.Swap;
                case SubseqType.MineCart:
                case SubseqType.Portal:
                return SubseqPhase.Warp;
                case SubseqType.MysticElevator:
                return SubseqPhase.RemoveElevator;
                case SubseqType.DestroyRoom:
                return SubseqPhase.Destroy;
                case SubseqType.CopyAbility:
                return SubseqPhase.CopyAbility;
                case SubseqType.RefillMovement:
                return SubseqPhase.Refill;
                case SubseqType.PatienceVein:
                return SubseqPhase.Patience;
                case SubseqType.NameDig:
                case SubseqType.NameRule:
                return SubseqPhase.Name;
                default:
                return SubseqPhase.Draw;
            }
        }
    }

    /// <summary>
    /// Clearing prevDiscardIDs and namedGems keeps an earlier effect's discards and names out of
    /// this effect's draw counts and scoring.
    /// </summary>
    public void Start(GameState gs, System.Random random) {

        gs.prevDiscardIDs = null;
        gs.namedGems = null;
        gs.subseq = this;

        // A discard cost is always paid first; DiscardCards switches to FirstPhase once the
        // discard is legal and applied.
        if (discard != DiscardType.None) {
            gs.subseqPhase = SubseqPhase.Discard;
        } else {
            gs.subseqPhase = FirstPhase;
        }

	}

    /// <summary>
    /// The phase checks are separate ifs, not else-ifs, so one call can fall through several steps.
    /// A FromDiscard effect goes Draw, PostDraw, PointsAndChain and then Done or its chain in a
    /// single call. It stops at the first phase that needs a player order.
    /// </summary>
    public void AutoAdvance(GameState gs) {
        // Lifts the elevator room off the map into tilesFound so that MoveElevator and
        // RotateElevator can place it again; throws when the player's location holds no room.
        if (gs.subseqPhase == SubseqPhase.RemoveElevator) {
            Loc loc = gs.CurrentPlayer.Loc;
            IRoom room = gs.map[loc];
            if (room == null) { throw new System.ArgumentNullException("elevator", "Couldn't find Mystic Elevator"); }
            gs.tilesFound.Add(room.Tile);
            gs.map[loc] = null;
            gs.subseqPhase = SubseqPhase.MysticElevator;
        }
        // FromDiscard needs no order: it takes its cards directly from the discard pile into the
        // hand.
        if (gs.subseqPhase == SubseqPhase.Draw && drawType == SubseqType.FromDiscard) {
            // make the draw

            int numToDraw = DesiredDrawAmount(gs);

            var drawn = new List<int>();
            // Walks the discard pile from its end, skipping cards this effect just discarded, so
            // the newest eligible cards are taken first. RemoveAt(i) shifts only later indices,
            // which the downward loop has already passed. Example: needing 2 from [p, q, r] where
            // r was just discarded takes q, then p.
            for (int i = gs.gemDiscard.Count - 1; i >= 0 && drawn.Count < numToDraw; i--) {
                if (gs.prevDiscardIDs != null && gs.prevDiscardIDs.Contains(gs.gemDiscard[i].id)) {
                    continue; // Cannot draw any used this turn
                }
                drawn.Add(gs.gemDiscard[i].id);
                gs.CurrentPlayer.hand.Add(gs.gemDiscard[i]);
                gs.gemDiscard.RemoveAt(i);
                if (drawn.Count >= numToDraw) {
                    break;
                }
            }
            gs.ReportCardsMoved(drawn, CardLocation.DiscardPile, CardLocations.HandOfPlayer(gs.currentPlayerNum));

            // Finish

            gs.subseqPhase = SubseqPhase.PostDraw;
        }
        // Simple, FromDiscard, Skill and Burn need no choice and go straight to scoring.
        // ChooseName waits for names and DigChoose waits for ConfirmDraw. Every other type waits
        // in Choose for a KeepCards, ReorderTiles or RotateAndBuild order.
        if (gs.subseqPhase == SubseqPhase.PostDraw) {
            switch(drawType) {
                case SubseqType.Simple:
                case SubseqType.FromDiscard:
                case SubseqType.Skill:
                case SubseqType.Burn:
                gs.subseqPhase = SubseqPhase.PointsAndChain;
                break;
                case SubseqType.ChooseName:
                gs.subseqPhase = SubseqPhase.Name;
                break;
                case SubseqType.DigChoose:
                gs.subseqPhase = SubseqPhase.ConfirmDraw;
                break;
                default:
                gs.subseqPhase = SubseqPhase.Choose;
                break;
            }
        }
        // Only Simple is settled automatically here, by moving every revealed card into the hand;
        // other types stay in Choose until an order arrives.
        if (gs.subseqPhase == SubseqPhase.Choose) {
            switch (drawType) {
                case SubseqType.Simple:
                gs.ReportCardsMoved(gs.gemFound.CardIDs(), CardLocation.Revealed, CardLocations.HandOfPlayer(gs.currentPlayerNum));
                gs.CurrentPlayer.hand.AddRange(gs.gemFound);
                gs.gemFound.Clear();
                gs.subseqPhase = SubseqPhase.PointsAndChain;
                break;
            }
        }
        if (gs.subseqPhase == SubseqPhase.Refill) {
            // Raises the remaining moves to drawAmount but never lowers them: with drawAmount 3, 1
            // becomes 3 and 5 stays 5.
            if (gs.movesRemaining < drawAmount) {
                gs.movesRemaining = drawAmount;
            }
            gs.subseqPhase = SubseqPhase.PointsAndChain;
        }
        if (gs.subseqPhase == SubseqPhase.Patience) {
            gs.CurrentPlayer.patience = true;
            gs.subseqPhase = SubseqPhase.PointsAndChain;
        }
        if (gs.subseqPhase == SubseqPhase.PointsAndChain) {
            switch(points) {
                case PointEffect.None:
                break;
                case PointEffect.PerRawHope:
                // Counts each gem occurrence across the discarded cards, not each card. Example:
                // discards holding two RawHope, one Echoglass and one Diamond earn 4. With no
                // RawHope the Echoglass counts for nothing, so one Echoglass and one Diamond earn
                // 1.
                int earnedPoints = GemCountInCardIDs(gs.prevDiscardIDs, Gem.RawHope);
                if (earnedPoints > 0) {
                    earnedPoints += GemCountInCardIDs(gs.prevDiscardIDs, Gem.Echoglass);
                }
                earnedPoints += GemCountInCardIDs(gs.prevDiscardIDs, Gem.Diamond);
                gs.CurrentPlayer.AddPoints(earnedPoints);
                break;
                case PointEffect.MinusOne:
                case PointEffect.One:
                case PointEffect.Two:
                // The point amount is the enum's underlying integer value.
                gs.CurrentPlayer.AddPoints((int)points);
                break;
                default:
                throw new System.NotImplementedException("Unrecognized point effect: " + this.points);
            }

            // With a chain, StartSubseq begins the next effect instead of finishing, so Done is
            // reached only at the end of the whole chain.
            if (chain == null) {
                gs.subseqPhase = SubseqPhase.Done;
            } else {
                gs.StartSubseq(chain, true);
            }
        }
    }

    /// <summary>
    /// Routes an order by its type and, where needed, by the current phase. An order that does not
    /// fit this subsequence yields OrderLegality.Subsequence, and Confirm and unknown types return
    /// that at once.
    /// </summary>
    public OrderLegality DoOrder(GameState gs, Order order, bool onlyCheckLegality = false) {
        OrderLegality result = OrderLegality.ProcessingFailure;
        switch(order.type) {

            case OrderType.ChooseCard:
            // The ReorderTiles type is tested before the phase, so its ChooseCard orders always
            // reach ReorderTiles, which does its own phase check.
            if (drawType == SubseqType.ReorderTiles) {
                result = ReorderTiles(gs, order.args, onlyCheckLegality);
            } else if (gs.subseqPhase == SubseqPhase.Discard) {
                result = DiscardCards(gs, order.args, onlyCheckLegality);
            } else if (gs.subseqPhase == SubseqPhase.ConfirmDraw) {
                result = ConfirmDraw(gs, onlyCheckLegality);
            } else {
                result = KeepCards(gs, order.args, onlyCheckLegality);
            }
            break;

            case OrderType.ChooseRotation:
            if (drawType == SubseqType.MysticElevator) {
                result = RotateElevator(gs, order.args[0], onlyCheckLegality);
            } else {
                result = RotateAndBuild(gs, order.args[0], onlyCheckLegality);
            }
            break;

            case OrderType.ChooseLocation:
            switch (gs.subseqPhase) {
                case SubseqPhase.Warp:
                result = Warp(gs, order.GetArgsAsLoc(), onlyCheckLegality);
                break;
                case SubseqPhase.Destroy:
                result = DestroyRoom(gs, order.GetArgsAsLoc(), onlyCheckLegality);
                break;
                case SubseqPhase.CopyAbility:
                result = CopyRoomAbility(gs, order.GetArgsAsLoc(), onlyCheckLegality); 
                break;
                case SubseqPhase.MysticElevator:
                result = MoveElevator(gs, order.GetArgsAsLoc(), onlyCheckLegality); 
                break;
                default:
                result = OrderLegality.Subsequence;
                break;
            }
            break;

            case OrderType.ChoosePlayer:
            result = SwapWithPlayer(gs, order.args[0], onlyCheckLegality);
            break;

            case OrderType.NameGems:
            result = NameGems(gs, order.args, false, onlyCheckLegality);
            break;
            
            case OrderType.ConsiderNames:
            result = NameGems(gs, order.args, true, onlyCheckLegality);
            break;

            case OrderType.DrawCard:
            result = ProcessDraw(gs, order.args, onlyCheckLegality);
            break;

            case OrderType.DrawTile:
            result = ProcessDrawTiles(gs, order.args, onlyCheckLegality);
            break;

            case OrderType.DrawSkill:
            result = ProcessDrawSkills(gs, order.args, onlyCheckLegality);
            break;

            case OrderType.Cancel:
            // Discard, Warp and CopyAbility are cancelled by dropping the whole subsequence and
            // returning to Move. Cancelling Swap during Move restores one move. Destroy cancels by
            // skipping to scoring without removing a room. Other phases cannot be cancelled.
            switch (gs.subseqPhase) {
                case SubseqPhase.Discard:
                case SubseqPhase.Warp:
                case SubseqPhase.CopyAbility:
                if (!onlyCheckLegality) {
                    gs.subseq = null;
                    gs.Phase = TurnPhase.Move;
                }
                result = OrderLegality.Legal;
                break;
                case SubseqPhase.Swap:
                if (!onlyCheckLegality) {
                    gs.subseq = null;
                    if (gs.Phase == TurnPhase.Move) {
                        gs.movesRemaining += 1; // gives back the "free move" they had
                    } else {
                        gs.Phase = TurnPhase.Move;
                    }
                }
                result = OrderLegality.Legal;
                break;
                case SubseqPhase.Destroy:
                if (!onlyCheckLegality) {
                    gs.subseqPhase = SubseqPhase.PointsAndChain;
                }
                result = OrderLegality.Legal;
                break;
                default:
                result = OrderLegality.Subsequence;
                break;
            }
            break;

            case OrderType.Confirm:
            default:
			return OrderLegality.Subsequence;

		}

        return result;
    }


    /// <summary>
    /// Builds a DrawCard, DrawTile or DrawSkill order listing the ids that a random draw for this
    /// effect would take, for the matching Process method to apply through DoOrder.
    /// </summary>
    public Order InventDraw(GameState gs) {

        int numToDraw = DesiredDrawAmount(gs);

        switch (drawType) {

            case SubseqType.Simple:
            case SubseqType.Choose:
            case SubseqType.Rule:
            case SubseqType.NameRule:
            case SubseqType.ChooseName:
            case SubseqType.Burn:
            // RandomCards yields draw-pile cards before discard-pile cards, which matches how
            // ProcessDraw decides which pile each id comes from.
            return new Order(OrderType.DrawCard, RandomCards(gs, numToDraw).Select(c => c.id).ToArray());

            case SubseqType.Dig:
            case SubseqType.DigChoose:
            case SubseqType.NameDig:
            // Dig types reveal cards until enough of them match criteria, so the order also
            // carries every non-matching card turned over on the way. Example: needing 2, with
            // matches at positions 1 and 4, stops with i = 5 and sends five ids. With too few
            // matches, i ends at the array length and every card is sent.
            var randCards = RandomCards(gs, 99999).ToArray(); // "nearly infinite"
            int matchCount = 0;
            int i;
            for (i = 0; i < randCards.Length; i++) {
                if (criteria(randCards[i], gs)) {
                    matchCount++;
                    if (matchCount >= numToDraw) {
                        i += 1;
                        break;
                    }
                }
            }
            var randomCardIDs = new int[i];
            for (int j = 0; j < randomCardIDs.Length; j++) {
                randomCardIDs[j] = randCards[j].id;
            }
            return new Order(OrderType.DrawCard, randomCardIDs);

            case SubseqType.BuildRoom:
            // Building draws exactly one tile, the one gs.NextTileId names.
            return new Order(OrderType.DrawTile, new int[] {gs.NextTileId});

            case SubseqType.Skill:
            // Skill ids are Skill enum values cast to int; ProcessDrawSkills matches them with the
            // same cast.
            var randomSkillIDs = gs.skillDeck.SelectRandom(gs.rand, numToDraw).Cast<int>().ToArray();
            return new Order(OrderType.DrawSkill, randomSkillIDs);

            case SubseqType.ReorderTiles:
            gs.ReshuffleRoomTilesIfNecessary();
            int[] tileIDs;
            // The end of tileStack is treated as the top. The order lists up to numToDraw tiles
            // from the end downward, or the whole stack in list order when it holds no more than
            // that.
            if (numToDraw >= gs.tileStack.Count) {
                tileIDs = gs.tileStack.Select(t => t.id).ToArray();
            } else {
                tileIDs = new int[numToDraw];
                for (int j = 0; j < numToDraw; j++) {
                    tileIDs[j] = gs.tileStack[gs.tileStack.Count-1-j].id;
                }
            }
            return new Order(OrderType.DrawTile, tileIDs);

            default:
            throw new System.NotImplementedException("Unrecognized draw type: " + this.drawType);
        }
    }


    /// <summary>
    /// Ids are positional: the first gemDraw.Count ids must be in the draw pile and any later ones
    /// in the discard pile, matching the order RandomCards yields. Example: with 3 cards in the
    /// draw pile, ids a, b and c are looked up there and d and e in the discard pile.
    /// </summary>
    public OrderLegality ProcessDraw(GameState gs, int[] drawIDs, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.Draw) { return OrderLegality.WrongPhase; }
        if (drawIDs.Length != drawIDs.Distinct().Count()) { return OrderLegality.DuplicateChoice; }

        int[] indices = new int[drawIDs.Length];
        for (int i = 0; i < drawIDs.Length; i++) {
            CardPile cardArr;
            if (i < gs.gemDraw.Count) {
                cardArr = gs.gemDraw;
            } else {
                cardArr = gs.gemDiscard;
            }
            int idx = cardArr.FindIndex(card => card.id == drawIDs[i]);
            if (idx == -1) { 
                return OrderLegality.CardMissing;
            } else {
                indices[i] = idx;
            }
        }

        // Simple draws go straight to the hand and Burn draws to the burn pile; all other types
        // reveal into gemFound for a later choice.
        if (!onlyCheckLegality) {
            CardPile targetArray;
            CardLocation targetLoc;
            switch(drawType) {
                case SubseqType.Simple: 
                targetArray = gs.CurrentPlayer.hand; 
                targetLoc = CardLocations.HandOfPlayer(gs.currentPlayerNum); 
                break;
                case SubseqType.Burn: 
                targetArray = gs.gemBurned; 
                targetLoc = CardLocation.BurnPile; 
                break;
                default: 
                targetArray = gs.gemFound; 
                targetLoc = CardLocation.Revealed; 
                break;
            }
            var movedCardIDs = new List<int>();
            for (int i = 0; i < indices.Length; i++) {
                Card card;
                if (i < gs.gemDraw.Count) {
                    card = gs.gemDraw[indices[i]];
                } else {
                    card = gs.gemDiscard[indices[i]];
                }
                targetArray.Add(card);
                movedCardIDs.Add(card.id);
            }
            // When the draw is larger than the draw pile, every draw-pile card was taken, since
            // ids are distinct. What is left of the discard pile then becomes the new draw pile
            // and the discard pile starts empty, which is reported as a shuffle.
            if (indices.Length < gs.gemDraw.Count) {
                gs.gemDraw.RemoveAll(card => drawIDs.Contains(card.id));
            } else if (indices.Length == gs.gemDraw.Count) {
                gs.gemDraw.Clear();
            } else {
                gs.gemDiscard.RemoveAll(card => drawIDs.Contains(card.id));

                gs.gemDraw = gs.gemDiscard;
                gs.gemDiscard = new CardPile();

                gs.ReportShuffleGems();
            }
            gs.ReportCardsMoved(movedCardIDs, CardLocation.DrawPile, targetLoc);

            // Divination note
            if (gs.CurrentPlayer.HasSkill(Skill.Divination)) {
                switch (drawType) {
                    case SubseqType.Choose:
                    case SubseqType.Rule:
                    case SubseqType.NameRule:
                    case SubseqType.ChooseName:
                    gs.ReportSkillUsed(gs.CurrentPlayer, Skill.Divination);
                    break;
                }
            }

            // Advance 
            gs.subseqPhase = SubseqPhase.PostDraw;
            AutoAdvance(gs);
        }

        return OrderLegality.Legal;
    }


    /// <summary>
    /// Each id must be in tileStack. The tiles are copied to tilesFound in the order given and then
    /// removed from the stack. ReshuffleRoomTilesIfNecessary runs before the onlyCheckLegality
    /// test.
    /// </summary>
    public OrderLegality ProcessDrawTiles(GameState gs, int[] drawIDs, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.Draw) { return OrderLegality.WrongPhase; }
        if (drawIDs.Length != drawIDs.Distinct().Count()) { return OrderLegality.DuplicateChoice; }

        gs.ReshuffleRoomTilesIfNecessary();

        int[] indices = new int[drawIDs.Length];
        for (int i = 0; i < drawIDs.Length; i++) {
            int idx = gs.tileStack.FindIndex(tile => tile.id == drawIDs[i]);
            if (idx == -1) { 
                return OrderLegality.CardMissing;
            } else {
                indices[i] = idx;
            }
        }

        if (!onlyCheckLegality) {
            for (int i = 0; i < indices.Length; i++) {
                gs.tilesFound.Add(gs.tileStack[indices[i]]);
            }
            for (int i = 0; i < drawIDs.Length; i++) {
                gs.tileStack.RemoveAll(tile => tile.id == drawIDs[i]);
            }

            // Advance 
            gs.subseqPhase = SubseqPhase.PostDraw;
            AutoAdvance(gs);
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// Only the first id becomes the player's skill, and every listed id is removed from skillDeck.
    /// An empty order sets the skill to Skill.None.
    /// </summary>
    public OrderLegality ProcessDrawSkills(GameState gs, int[] drawIDs, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.Draw) { return OrderLegality.WrongPhase; }
        if (drawIDs.Length != drawIDs.Distinct().Count()) { return OrderLegality.DuplicateChoice; }

        int[] indices = new int[drawIDs.Length];
        for (int i = 0; i < drawIDs.Length; i++) {
            int idx = gs.skillDeck.FindIndex(skill => (int)skill == drawIDs[i]);
            if (idx == -1) { 
                return OrderLegality.CardMissing;
            } else {
                indices[i] = idx;
            }
        }

        if (!onlyCheckLegality) {
            Skill skillDrawn = Skill.None;
            if (indices.Length > 0) {
                skillDrawn = gs.skillDeck[indices[0]];
            }
            gs.CurrentPlayer.skill = skillDrawn;
            gs.skillDeck.RemoveAll(skill => drawIDs.Contains((int)skill));

            // Advance 
            gs.subseqPhase = SubseqPhase.PostDraw;
            AutoAdvance(gs);
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// With onlyConsidering, the count check is skipped and the names are stored without leaving
    /// Name. A final order needs exactly gemsToName distinct codes. ChooseName then returns
    /// KeepCards' result for an empty pick, so KeepCards' legality rules apply and, when legal,
    /// only criteria-matching cards are kept. Other types go on to Draw.
    /// </summary>
    public OrderLegality NameGems(GameState gs, int[] gemCodes, bool onlyConsidering = false, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.Name) { return OrderLegality.WrongPhase; }
        if (!onlyConsidering) {
            if (gemCodes.Length > gemsToName) { return OrderLegality.TooManyChoices; }
            if (gemCodes.Length < gemsToName) { return OrderLegality.TooFewChoices; }
        }
        if (gemCodes.Length != gemCodes.Distinct().Count()) { return OrderLegality.DuplicateChoice; }

        if (!onlyCheckLegality) {
            gs.namedGems = gemCodes.Cast<Gem>().ToArray();

            if (!onlyConsidering) {
                switch (drawType) {
                    case SubseqType.ChooseName:
                    return KeepCards(gs, new int[0], onlyCheckLegality);
                    default:
                    break;
                }
                gs.subseqPhase = SubseqPhase.Draw;
            }
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// Pays the discard cost from the hand; every id must be distinct and held by the current
    /// player.
    /// </summary>
    public OrderLegality DiscardCards(GameState gs, int[] cardIDs, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.Discard) { return OrderLegality.WrongPhase; }
        if (cardIDs.Length != cardIDs.Distinct().Count()) { return OrderLegality.DuplicateChoice; }
        if (!gs.CurrentPlayer.hand.ContainsIDs(cardIDs)) { return OrderLegality.CardMissing; }

        // One needs exactly one card and All the whole hand; AnyAmount accepts any number,
        // including none.
        switch (discard) {
            case DiscardType.AnyAmount:
            break;
            case DiscardType.One:
            if (cardIDs.Length > 1) { return OrderLegality.TooManyChoices; }
            if (cardIDs.Length < 1) { return OrderLegality.TooFewChoices; }
            break;
            case DiscardType.All:
            if (cardIDs.Length > gs.CurrentPlayer.hand.Count) { return OrderLegality.TooManyChoices; }
            if (cardIDs.Length < gs.CurrentPlayer.hand.Count) { return OrderLegality.TooFewChoices; }
            break;
            case DiscardType.FireRuby:
            case DiscardType.Obsidian:
            case DiscardType.Permafrost:
            case DiscardType.Electrum:
            case DiscardType.Soulstone:
            case DiscardType.RawHope:
            case DiscardType.StarTear:
            case DiscardType.Diamond:
            case DiscardType.Echoglass:
            case DiscardType.Warpstone:
            case DiscardType.Orichalcum:
            // A gem-named cost needs exactly one card carrying that gem, found by converting
            // discard to Gem by its numeric value. For a gem that Gems.IsStandard accepts, a card
            // carrying Diamond substitutes.
            if (cardIDs.Length > 1) { return OrderLegality.TooManyChoices; }
            if (cardIDs.Length < 1) { return OrderLegality.TooFewChoices; }
            if (!CardIDsContainGem(cardIDs, (Gem)discard)) {
                if (!Gems.IsStandard((Gem)discard) || !CardIDsContainGem(cardIDs, Gem.Diamond)) {
                    return OrderLegality.GemsInsufficient;
                }
            }
            break;
            case DiscardType.OrichalcumOrDiamond:
            if (cardIDs.Length > 1) { return OrderLegality.TooManyChoices; }
            if (cardIDs.Length < 1) { return OrderLegality.TooFewChoices; }
            if (!CardIDsContainGem(cardIDs, Gem.Diamond) 
            && !CardIDsContainGem(cardIDs, Gem.Orichalcum)) {
                return OrderLegality.GemsInsufficient;
            }
            break;
            case DiscardType.None:
            throw new System.Exception("In subsequence phase Discard with a discard type of None");
            default:
            throw new System.NotImplementedException("Unrecognized discard type: " + discard);
        }

        if (!onlyCheckLegality) {
            // prevDiscardIDs feeds the AmountDiscarded draw count, the PerRawHope score and the
            // FromDiscard rule that skips just-discarded cards.
            gs.gemDiscard.AddRange(gs.CurrentPlayer.hand.RemoveIDs(cardIDs));
            gs.prevDiscardIDs = cardIDs;
            gs.ReportCardsMoved(cardIDs, CardLocations.HandOfPlayer(gs.currentPlayerNum), CardLocation.DiscardPile);
            gs.subseqPhase = FirstPhase;
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// Used by DigChoose: revealed cards failing criteria go to the discard pile, so only matches
    /// remain to pick from in Choose. It does not call AutoAdvance.
    /// </summary>
    public OrderLegality ConfirmDraw(GameState gs, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.ConfirmDraw) { return OrderLegality.WrongPhase; }

        if (!onlyCheckLegality) {
            List<int> discardedIDs = new List<int>();
            for (int i = 0; i < gs.gemFound.Count; i++) {
                Card card = gs.gemFound[i];
                if (!criteria(card, gs)) {
                    gs.gemDiscard.Add(card);
                    discardedIDs.Add(card.id);
                }
            }
            gs.gemFound.RemoveAll(card => discardedIDs.Contains(card.id));
            if (discardedIDs.Count > 0) {
                gs.ReportCardsMoved(discardedIDs, CardLocation.Revealed, CardLocation.DiscardPile);
            }

            gs.subseqPhase = SubseqPhase.Choose;
        }

        return OrderLegality.Legal;
    }


    /// <summary>
    /// Legal only in Choose, or in Name for ChooseName, whose keep step runs straight from
    /// NameGems.
    /// </summary>
    public OrderLegality KeepCards(GameState gs, int[] cardIDs, bool onlyCheckLegality = false) {
        if (drawType == SubseqType.BuildRoom) { return OrderLegality.SubsequenceType; }
        var expectedPhase = (drawType == SubseqType.ChooseName) ? SubseqPhase.Name : SubseqPhase.Choose;
        if (gs.subseqPhase != expectedPhase) { return OrderLegality.WrongPhase; }
        if (cardIDs.Length != cardIDs.Distinct().Count()) { return OrderLegality.DuplicateChoice; }

        if (!gs.gemFound.ContainsIDs(cardIDs)) { return OrderLegality.CardMissing; }

        // Without criteria, or for DigChoose, the player picks up to selectAmount cards and must
        // reach that count unless taking everything revealed. Example: selectAmount 2 with one
        // card revealed accepts a single pick.
        if (criteria == null || drawType == SubseqType.DigChoose) {
            if (cardIDs.Length > selectAmount) { return OrderLegality.TooManyChoices; }
            if (cardIDs.Length < selectAmount && cardIDs.Length < gs.gemFound.Count) { return OrderLegality.TooFewChoices; }
        } else {
            // Otherwise matching cards are kept for free, and picking them counts for nothing.
            // Only non-matching picks count, and fewer than selectAmount is allowed only when no
            // non-matching card is left unpicked. Example: 5 revealed, 2 matching and selectAmount
            // 1 means exactly one of the other 3 must be picked.
            int legalKeepers = 0;
            int legalDiscardable = 0;
            foreach (Card card in gs.gemFound) {
                if (criteria(card, gs)) continue; // always keep
                if (cardIDs.Contains(card.id)) legalKeepers += 1;
                else legalDiscardable += 1;
            }
            if (legalKeepers > selectAmount) { return OrderLegality.TooManyChoices; }
            if (legalKeepers < selectAmount && legalDiscardable > 0) { return OrderLegality.TooFewChoices; }
        }

        if (!onlyCheckLegality) {
            var cardsKept = new List<int>(cardIDs.Length);
            var cardsDiscarded = new List<int>();
            // Every revealed card ends up either in the hand or in the discard pile, which is why
            // gemFound can be cleared afterwards.
            foreach (Card card in gs.gemFound) {
                if (cardIDs.Contains(card.id)         // kept by choice
                || (criteria != null                  // kept by criteria
                && drawType != SubseqType.DigChoose   // but not DigChoose
                && criteria(card, gs)) )
                { 
                    gs.CurrentPlayer.hand.Add(card);
                    cardsKept.Add(card.id);
                } else {
                    gs.gemDiscard.Add(card);
                    cardsDiscarded.Add(card.id);
                }
            }
            gs.gemFound.Clear();

            if (cardsKept.Count > 0) {
                gs.ReportCardsMoved(cardsKept, CardLocation.Revealed, CardLocations.HandOfPlayer(gs.currentPlayerNum));
                gs.EchoCardsKept(gs.CurrentPlayer, cardsKept.Count);
            }
            if (cardsDiscarded.Count > 0) {
                gs.ReportCardsMoved(cardsDiscarded, CardLocation.Revealed, CardLocation.DiscardPile);
            }

            gs.subseqPhase = SubseqPhase.PointsAndChain;
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// The order must list every tile in tilesFound exactly once. Tiles are pushed back in reverse,
    /// so tileIDs[0] lands at the end of tileStack and is the next tile taken as top. Example: ids
    /// x, y and z are appended as z, y, x.
    /// </summary>
    public OrderLegality ReorderTiles(GameState gs, int[] tileIDs, bool onlyCheckLegality = false) {
        if (drawType != SubseqType.ReorderTiles) { return OrderLegality.SubsequenceType; }
        if (gs.subseqPhase != SubseqPhase.Choose) { return OrderLegality.WrongPhase; }
        if (tileIDs.Length < gs.tilesFound.Count) { return OrderLegality.TooFewChoices; }
        if (tileIDs.Length > gs.tilesFound.Count) { return OrderLegality.TooManyChoices; }
        if (tileIDs.Length != tileIDs.Distinct().Count()) { return OrderLegality.DuplicateChoice; }

        int[] indices = new int[tileIDs.Length];
        for (int i = 0; i < tileIDs.Length; i++) {
            int idx = gs.tilesFound.FindIndex(tile => tile.id == tileIDs[i]);
            if (idx == -1) { 
                return OrderLegality.CardMissing; 
            } else {
                indices[i] = idx;
            }
        }

        if (!onlyCheckLegality) {
            for (int i = indices.Length - 1; i >= 0; i--) {
                gs.tileStack.Add(gs.tilesFound[indices[i]]);
            }
            gs.tilesFound.Clear();
            gs.subseqPhase = SubseqPhase.PointsAndChain;
        }
        return OrderLegality.Legal;
    }


    public OrderLegality RotateAndBuild(GameState gs, int rotation, bool onlyCheckLegality = false) {
        if (drawType != SubseqType.BuildRoom) { return OrderLegality.SubsequenceType; }
        if (gs.subseqPhase != SubseqPhase.Choose) { return OrderLegality.WrongPhase; }
        // Building needs exactly one found tile, which BuildRoom's DrawTile order provides.
        if (gs.tilesFound.Count != 1) { return OrderLegality.TileUnspecified; }

        Loc locToBuild;
        // During SetupMap the room goes on startingLocation without any door check.
        if (gs.Phase == TurnPhase.SetupMap) {
            locToBuild = gs.startingLocation;
        } else {
            LocAndFacing? destResult = gs.map.GoThrough(gs.tentativeMove, gs.buildDirection);
            if (destResult == null) { return OrderLegality.NoDoor; }
            // GoThrough gives the destination and the facing on entry. The tile needs a door on
            // the side opposite that facing, rotated by -rotation so the direction matches the
            // unrotated tile's door list.
            Direction doorNeeded = Directions.RotateBy(Directions.Invert(destResult.Value.facing), -rotation);
            int doorIdx = gs.tilesFound[0].doors.FindIndex(door => door.direction == doorNeeded);
            if (doorIdx < 0) { return OrderLegality.NeedReverseDoor; }
            locToBuild = destResult.Value.loc;
        }

        if (!onlyCheckLegality) {
            // tracking variables
            if (gs.trackAchievements) {
                gs.lastBuiltLoc = locToBuild;
            }
            // build room
            gs.map[locToBuild] = new Room(gs.tilesFound[0], rotation);
            gs.tilesFound.Clear();
            gs.subseqPhase = SubseqPhase.PointsAndChain;
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// Places the lifted elevator room, rotated, at the current player's location. The rotation
    /// must give a door on a side where the map reports an entrance from that location. Because the
    /// room goes to CurrentPlayer.Loc, a MoveElevator order must come first for the room to land
    /// elsewhere.
    /// </summary>
    public OrderLegality RotateElevator(GameState gs, int rotation, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.MysticElevator) { return OrderLegality.WrongPhase; }
        if (gs.tilesFound.Count != 1) { return OrderLegality.TileUnspecified; }

        var newRoom = new Room(gs.tilesFound[0], rotation);
        Loc elevatorLoc = gs.CurrentPlayer.Loc;
        bool hasExtraDoor = false;
        foreach (Direction direction in EnumUtil.GetValues<Direction>()) {
            if (newRoom.GetDoor(direction) != null && gs.map.HasEntranceFrom(elevatorLoc, direction)) {
                hasExtraDoor = true;
                break;
            }
        }
        if (!hasExtraDoor) { return OrderLegality.NeedReverseDoor; }

        if (!onlyCheckLegality) {
            gs.map[elevatorLoc] = newRoom;
            gs.tilesFound.Clear();
            gs.tentativeMove = elevatorLoc;
            // Distances are recomputed from the elevator's new spot so later movement starts from
            // there.
            gs.map.CalculateDistancesFrom(elevatorLoc);
            gs.subseqPhase = SubseqPhase.PointsAndChain;
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// The destination must be an empty map cell with some entrance. The phase stays MysticElevator
    /// so that RotateElevator can still place the room.
    /// </summary>
    public OrderLegality MoveElevator(GameState gs, Loc destination, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.MysticElevator) { return OrderLegality.WrongPhase; }
        IRoom room = gs.map[destination];
        if (room != null) { return OrderLegality.AlreadyBuilt; }

        if (!gs.map.HasAnyEntrance(destination)) { return OrderLegality.NoDoor; }
        
        if (!onlyCheckLegality) {
            gs.tentativeMove = destination;
            Loc oldLoc = gs.CurrentPlayer.Loc;
            // carry everyone from the old location with you
            foreach (Player player in gs.players) {
                if (player.Loc == oldLoc) {
                    player.Loc = destination;
                }
            }
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// The target must hold a non-tunnel room. For MineCart, the target room's own ability must
    /// also be a MineCart.
    /// </summary>
    public OrderLegality Warp(GameState gs, Loc destination, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.Warp) { return OrderLegality.WrongPhase; }
        IRoom room = gs.map[destination];
        if (room == null) { return OrderLegality.NoRoom; }
        if (room.Tile.tunnel != Tunnel.None) { return OrderLegality.Tunnel; }
        if (drawType == SubseqType.MineCart) {
            Subsequence ss = room.Tile.ability;
            if (ss == null || ss.drawType != SubseqType.MineCart) { 
                return OrderLegality.InvalidTarget;
            }           
        }
        if (!onlyCheckLegality) {
            // Relies on TurnPhase ordering. Before FinishingOrders, the warp is replayed as an
            // ordinary location order through gs.DoOrder; otherwise the player is placed directly
            // and the effect goes on to scoring.
            if (gs.Phase < TurnPhase.FinishingOrders) { // Copied mine cart during our turn
                gs.subseq = null; // remove subsequence
                gs.Phase = TurnPhase.Move; // back to Move phase (in case we were in Passing)
                gs.DoOrder(Order.ToLoc(destination));
            } else {
                gs.CurrentPlayer.Loc = destination;
                gs.subseqPhase = SubseqPhase.PointsAndChain;
                if (gs.trackAchievements) {
                    var enteredRoom = gs.map[destination];
                    if (enteredRoom != null) { gs.roomsEnteredThisTurn.Add(enteredRoom); }
                }
            }
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// The room must exist and hold no player. Its tile goes to index 0, the bottom of tileStack,
    /// since draws take tiles from the end.
    /// </summary>
    public OrderLegality DestroyRoom(GameState gs, Loc location, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.Destroy) { return OrderLegality.WrongPhase; }
        IRoom room = gs.map[location];
        if (room == null) { return OrderLegality.NoRoom; }
        foreach (Player player in gs.players) {
            if (player.Loc == location) { return OrderLegality.MustBeEmpty; }
        }
        if (!onlyCheckLegality) {
            gs.tileStack.Insert(0, room.Tile);
            gs.map[location] = null;
            gs.subseqPhase = SubseqPhase.PointsAndChain;
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// The target room must have an ability and at least one player in it. That ability then starts
    /// as a new subsequence through gs.StartSubseq.
    /// </summary>
    public OrderLegality CopyRoomAbility(GameState gs, Loc location, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.CopyAbility) { return OrderLegality.WrongPhase; }
        IRoom room = gs.map[location];
        if (room == null) { return OrderLegality.NoRoom; }
        if (room.Tile.ability == null) { return OrderLegality.MustHaveAbility; }
        bool foundPlayer = false; // we could speed this up a bit and put another one in RefillMovement mode, but I really don't want to
        foreach (Player player in gs.players) {
            if (player.Loc == location) {
                foundPlayer = true;
            }
        }
        if (!foundPlayer) { return OrderLegality.MustHavePlayer; }
        if (!onlyCheckLegality) {
            gs.StartSubseq(room.Tile.ability, false);
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// Any in-range player index is accepted. The current player takes the target's location and
    /// the target takes the current player's old one.
    /// </summary>
    public OrderLegality SwapWithPlayer(GameState gs, int targetPlayerNum, bool onlyCheckLegality = false) {
        if (gs.subseqPhase != SubseqPhase.Swap) { return OrderLegality.WrongPhase; }
        if (targetPlayerNum < 0 || targetPlayerNum >= gs.players.Count) { return OrderLegality.InvalidTarget; }
        if (!onlyCheckLegality) {
            var location = gs.players[targetPlayerNum].Loc;
            gs.map.CalculateDistancesFrom(location); // do this while the dest is still free
            gs.tentativeMove = location;
            gs.players[targetPlayerNum].Loc = gs.CurrentPlayer.Loc; // move them to our previous location
            gs.CurrentPlayer.Loc = location;
            gs.subseqPhase = SubseqPhase.PointsAndChain;

            if (gs.trackAchievements) {
                var enteredRoom = gs.map[location];
                if (enteredRoom != null) { gs.roomsEnteredThisTurn.Add(enteredRoom); }
            }
        }
        return OrderLegality.Legal;
    }


    /// <summary>
    /// Lazy iterator: nothing is chosen until it is enumerated, which is why callers use ToArray.
    /// Example: count 5 with 3 cards in the draw pile yields up to 3 random draw-pile cards, then 2
    /// from the discard pile.
    /// </summary>
    public IEnumerable<Card> RandomCards(GameState gs, int count) {
        if (count <= 0) { yield break; }
        if (gs.overrideRng == null) {
            foreach (Card card in gs.gemDraw.SelectRandom(gs.rand, count)) {
                yield return card;
            }
            count -= gs.gemDraw.Count;
            if (count > 0) {
                foreach (Card card in gs.gemDiscard.SelectRandom(gs.rand, count)) {
                    yield return card;
                }
            }
        } else {
            // slow way to select N items from the deck, but allows us to override the RNG
            // at a specific point in the deck to load specific card types for testing
            for (int i = gs.gemDraw.Count - 1; i >= 0; i--) {
                yield return gs.gemDraw[i];
                count -= 1;
                if (count <= 0) {
                    yield break;
                }
            }
            gs.gemDiscard.Shuffle(gs.rand);
            for (int i = gs.gemDiscard.Count - 1; i >= 0; i--) {
                yield return gs.gemDiscard[i];
                count -= 1;
                if (count <= 0) {
                    yield break;
                }
            }
        }
    }
    
    /// <summary>
    /// Example: DrawUpTo with drawAmount 5 and 3 cards in hand gives 2; with 7 in hand it gives 0,
    /// never a negative count.
    /// </summary>
    private int DesiredDrawAmount(GameState gs) {
        int count = drawAmount;
        switch (specialDraw) {
            case SpecialDrawAmount.Normal:
            break;
            case SpecialDrawAmount.DrawUpTo:
            count = Math.Max(0, count - gs.CurrentPlayer.hand.Count);
            break;
            case SpecialDrawAmount.AmountDiscarded:
            count += gs.prevDiscardIDs != null ? gs.prevDiscardIDs.Length : 0;
            break;
            case SpecialDrawAmount.AmountInHand:
            count += gs.CurrentPlayer.hand.Count;
            break;
            case SpecialDrawAmount.PlayersAheadInScore:
            foreach (Player player in gs.players) {
                if (player != gs.CurrentPlayer && player.score > gs.CurrentPlayer.score) {
                    count += 1;
                }
            }
            break;
            default:
            throw new System.NotImplementedException("Unrecognized special draw: " + specialDraw);
        }
        
        // Divination adds 2 to counts above 4 and 1 otherwise, so 5 becomes 7 and 4 becomes 5.
        if (gs.CurrentPlayer.HasSkill(Skill.Divination)) {
            switch (drawType) {
                case SubseqType.Choose:
                case SubseqType.Rule:
                case SubseqType.NameRule:
                case SubseqType.ChooseName:
                if (count > 4) {
                    count += 2;
                } else {
                    count += 1;
                }
                break;
            }
        }

        return count;
    }


	/// <summary>
	/// Card definitions are looked up in Cards.deck by id; returns true at the first card carrying
	/// the gem.
	/// </summary>
	private bool CardIDsContainGem(int[] cardIDs, Gem gem) {
        foreach (int id in cardIDs) {
            foreach (Gem cardGem in Cards.deck[id].gems) {
                if (cardGem == gem) {
                    return true;
                }
            }
        }
        return false;
    }


    /// <summary>
    /// Counts every occurrence, so a card listing the gem twice adds 2.
    /// </summary>
    private int GemCountInCardIDs(int[] cardIDs, Gem gem) {
        int count = 0;
        foreach (int id in cardIDs) {
            foreach (Gem cardGem in Cards.deck[id].gems) {
                if (cardGem == gem) {
                    count += 1;
                }
            }
        }
        return count;
    }

}
}
