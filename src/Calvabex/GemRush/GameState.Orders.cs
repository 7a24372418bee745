using System;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex.GemRush {

    /// <summary>
    /// The orders GameState handles itself when no subsequence is running. Each checks first and
    /// changes nothing unless it is legal and onlyCheck is false.
    /// </summary>
    public partial class GameState {

        /// <summary>
        /// Resets this state in place (GameView keeps its subscriptions to it and to the map).
        /// </summary>
        OrderLegality NewGame(int[] args, bool onlyCheck) {
            if (args.Length < 4) return OrderLegality.TooFewChoices;
            if (args.Length > 3 + 7) return OrderLegality.TooManyChoices;
            if (!Enum.IsDefined(typeof(GameMode), args[0])) return OrderLegality.WrongMode;
            int[] colors = args.Skip(3).ToArray();
            if (colors.Distinct().Count() != colors.Length) return OrderLegality.DuplicateChoice;
            if (colors.Any(color => color < 0 || !Gems.IsStandard((Gem)color))) return OrderLegality.InvalidTarget;
            if (onlyCheck) return OrderLegality.Legal;

            mode = (GameMode)args[0];
            targetScore = args[1] > 0 ? args[1] : defaultTargetScore;
            setupFlags = (GameSetupFlags)args[2];
            // Normal and Same draw skills; None keeps everyone at None, and so does Custom unless a
            // SetPlayerSkill order says otherwise (Unassigned there means a random skill).
            Skill startSkill = (SkillMode == GameSetupFlags.SkillModeNormal || SkillMode == GameSetupFlags.SkillModeSame) ? Skill.Unassigned : Skill.None;
            players = new List<Player>();
            foreach (int color in colors) {
                AddPlayer((Gem)color).skill = startSkill;
            }
            currentPlayerNum = 0;
            turnNum = -1;
            gameIsOver = false;
            finalRound = false;
            setupStep = 0;
            playersDealt = 0;
            finishingStep = 0;

            gemDraw = new CardPile();
            gemDraw.AddRange(Cards.deck);
            gemDiscard = new CardPile();
            gemFound.Clear();
            gemBurned.Clear();
            foreach (KeyValuePair<Loc, IRoom> kvp in map.ToList()) {
                map[kvp.Key] = null;
            }
            tilesFound.Clear();
            tileStack.Clear();
            ReshuffleRoomTilesIfNecessary();
            skillDeck = new List<Skill>(Skills.Enabled());

            subseq = null;
            prevDiscardIDs = null;
            namedGems = null;
            consideredCardIDs.Clear();
            transmogrifiedCard = null;
            transmogrifiedGems = null;
            movesRemaining = 0;
            _tentativeMove = startingLocation;
            lastBuiltLoc = null;
            roomsEnteredThisTurn.Clear();
            roomsUsedThisTurn.Clear();
            scoreAtTurnStart = 0;
            doorsBuiltThisTurn = 0;
            diamondOnlyPointsThisTurn = 0;
            handEmptiedOnConstructionThisTurn = false;
            Phase = TurnPhase.SetupMap;
            return OrderLegality.Legal;
        }

        /// <summary>
        /// Only right after NewGame, before set-up has drawn anything.
        /// </summary>
        OrderLegality SetPlayerSkill(int playerNum, Skill skill, bool onlyCheck) {
            if (Phase != TurnPhase.SetupMap || setupStep != 0) return OrderLegality.WrongPhase;
            if (playerNum < 0 || playerNum >= players.Count) return OrderLegality.InvalidTarget;
            if (skill != Skill.Unassigned && skill != Skill.None && !skill.IsEnabled()) return OrderLegality.InvalidTarget;
            if (!onlyCheck) {
                players[playerNum].skill = skill;
                skillDeck.Remove(skill);
            }
            return OrderLegality.Legal;
        }

        OrderLegality DiscardToLimit(int[] cardIDs, bool onlyCheck) {
            Player player = CurrentPlayer;
            if (cardIDs.Length != cardIDs.Distinct().Count()) return OrderLegality.DuplicateChoice;
            if (!player.hand.ContainsIDs(cardIDs)) return OrderLegality.CardMissing;
            int excess = player.hand.Count - player.CurrentHandLimit;
            if (cardIDs.Length > excess) return OrderLegality.TooManyChoices;
            if (cardIDs.Length < excess) return OrderLegality.TooFewChoices;
            if (!onlyCheck) {
                gemDiscard.AddRange(player.hand.RemoveIDs(cardIDs));
                ReportCardsMoved(cardIDs, CardLocations.HandOfPlayer(currentPlayerNum), CardLocation.DiscardPile);
            }
            return OrderLegality.Legal;
        }

        /// <summary>
        /// Any room may be chosen; the movement is checked when the move is used, and a Warp
        /// reaches rooms beyond it.
        /// </summary>
        OrderLegality ChooseLocation(Loc loc, bool onlyCheck) {
            IRoom room = map[loc];
            if (room == null) return OrderLegality.NoRoom;
            if (room.Tile.tunnel != Tunnel.None) return OrderLegality.Tunnel;
            if (!onlyCheck) tentativeMove = loc;
            return OrderLegality.Legal;
        }

        /// <summary>
        /// Discards one card with a Warpstone to go to the chosen room without spending movement.
        /// </summary>
        OrderLegality Warp(int cardID, bool onlyCheck) {
            Player player = CurrentPlayer;
            if (tentativeMove == player.Loc) return OrderLegality.InvalidTarget;
            Card card = player.hand.FirstOrDefault(c => c.id == cardID);
            if (card == null) return OrderLegality.CardMissing;
            if (!card.CurrentGems(this, player).Contains(Gem.Warpstone)) return OrderLegality.GemsInsufficient;
            if (!onlyCheck) {
                player.hand.Remove(card);
                gemDiscard.Add(card);
                ReportCardsMoved(new[] { cardID }, CardLocations.HandOfPlayer(currentPlayerNum), CardLocation.DiscardPile);
                if (trackAchievements) roomsEnteredThisTurn.Add(TentativeRoom);
                player.Loc = tentativeMove;
                map.CalculateDistancesFrom(player.Loc);
                OnWarp?.Invoke(player);
            }
            return OrderLegality.Legal;
        }

        /// <summary>
        /// Goes to the chosen room and uses its ability. Action cost ends the turn after it; Move
        /// cost takes one more movement; free and move-cost abilities work once a turn per room.
        /// </summary>
        OrderLegality UseRoom(bool onlyCheck) {
            IRoom room = TentativeRoom;
            Subsequence ability = room.Tile.ability;
            if (ability == null) return OrderLegality.MustHaveAbility;
            ActionCost cost = room.Tile.abilityCost;
            if (room.distFromPlayer < 0) return OrderLegality.NoPath;
            if (room.distFromPlayer + (cost == ActionCost.Move ? 1 : 0) > movesRemaining) return OrderLegality.MovementInsufficient;
            if (cost != ActionCost.Action && roomsUsedThisTurn.Contains(tentativeMove)) return OrderLegality.InvalidTarget;
            if (!onlyCheck) {
                CommitMove();
                if (cost == ActionCost.Action) {
                    Phase = TurnPhase.FinishingOrders;
                } else {
                    roomsUsedThisTurn.Add(tentativeMove);
                    if (cost == ActionCost.Move) movesRemaining -= 1;
                }
                StartSubseq(ability, false);
            }
            return OrderLegality.Legal;
        }

        /// <summary>
        /// Builds through a door of the chosen room into empty space; the door is paid for next.
        /// </summary>
        OrderLegality Build(int direction, bool onlyCheck) {
            if (!Enum.IsDefined(typeof(Direction), direction)) return OrderLegality.NoDoor;
            Direction dir = (Direction)direction;
            IRoom room = TentativeRoom;
            if (room.GetDoor(dir) == null) return OrderLegality.NoDoor;
            Loc? site = map.GoFrom(tentativeMove, dir);
            if (site == null) return OrderLegality.NoDoor;
            if (map[site.Value] != null) return OrderLegality.AlreadyBuilt;
            if (room.distFromPlayer < 0) return OrderLegality.NoPath;
            if (tileStack.Count == 0 && RoomTiles.deck.Count <= map.Count() + tilesFound.Count) return OrderLegality.TileUnspecified;
            if (!onlyCheck) {
                buildDirection = dir;
                Phase = TurnPhase.Build;
            }
            return OrderLegality.Legal;
        }

        /// <summary>
        /// The default action: go to the chosen room and end the turn.
        /// </summary>
        OrderLegality EndMove(bool onlyCheck) {
            int dist = TentativeRoom.distFromPlayer;
            if (dist < 0) return OrderLegality.NoPath;
            if (dist > movesRemaining) return OrderLegality.MovementInsufficient;
            if (!onlyCheck) {
                CommitMove();
                Phase = TurnPhase.FinishingOrders;
            }
            return OrderLegality.Legal;
        }

        void CommitMove() {
            IRoom room = TentativeRoom;
            movesRemaining -= room.distFromPlayer;
            if (trackAchievements) roomsEnteredThisTurn.Add(room);
            CurrentPlayer.Loc = tentativeMove;
            map.CalculateDistancesFrom(tentativeMove);
        }

        /// <summary>
        /// Pays for DoorBeingBuilt with the chosen cards (ConstructionPanel previews the same
        /// sums). Reaching the door takes distFromPlayer + 1 moves; beyond the moves left it costs
        /// a Warpstone instead, and a spare Warpstone makes the trip free too. Excavation,
        /// Preparation and Oblation cover gems the cards miss.
        /// </summary>
        OrderLegality PayForDoor(int[] cardIDs, bool saveWarpstone, bool onlyCheck) {
            Player player = CurrentPlayer;
            if (cardIDs.Length != cardIDs.Distinct().Count()) return OrderLegality.DuplicateChoice;
            if (!player.hand.ContainsIDs(cardIDs)) return OrderLegality.CardMissing;
            List<Card> cards = cardIDs.Select(id => player.hand.First(c => c.id == id)).ToList();
            Door door = DoorBeingBuilt;
            int dist = TentativeRoom.distFromPlayer;
            bool warpNeeded = dist + 1 > movesRemaining;
            GemGroup cost = door.cost;
            if (warpNeeded) {
                cost = new GemGroup(cost);
                cost.AddGem(Gem.Warpstone, 1);
            }
            if (!cost.AllCardsAllowed(cards, this, player)) return OrderLegality.IrrelevantCard;
            GemGroup paid = new GemGroup(cards, this, player);
            GemGroup leftovers;
            int missing = paid.TryPayFor(cost, player, saveWarpstone, out leftovers);
            int warpMissing = Math.Max(0, cost[Gem.Warpstone] - paid[Gem.Warpstone]);
            if (warpMissing > 0) return OrderLegality.GemsInsufficient;
            bool travelFree = warpNeeded || leftovers[Gem.Warpstone] >= 1;
            bool excavated = false;
            bool prepared = false;
            int oblations = 0;
            if (missing > 0 && door.points == 1 && player.HasSkill(Skill.Excavation) && !player.skillExhausted) {
                excavated = true;
                missing = 0;
            }
            if (missing > 0 && player.HasSkill(Skill.Preparation) && movesRemaining - (travelFree ? 0 : dist + 1) >= 2) {
                prepared = true;
                missing--;
            }
            if (missing > 0 && player.HasSkill(Skill.Oblation)) {
                oblations = missing;
                missing = 0;
            }
            if (missing > 0) return OrderLegality.GemsInsufficient;
            if (onlyCheck) return OrderLegality.Legal;

            var skillsUsed = new List<Skill>();
            if (excavated) skillsUsed.Add(Skill.Excavation);
            if (prepared) skillsUsed.Add(Skill.Preparation);
            if (oblations > 0) skillsUsed.Add(Skill.Oblation);
            GemGroup extras = UsableExtras(cards, cost, paid, leftovers, player);
            int points = door.points + extras[Gem.Orichalcum] - oblations;
            if (player.HasSkill(Skill.Ostentation) && door.points >= 4) {
                points += 2;
                skillsUsed.Add(Skill.Ostentation);
            }
            if (player.HasSkill(Skill.Decoration) && (paid[Gem.Warpstone] > 0 || extras[Gem.Orichalcum] > 0)) {
                points++;
                skillsUsed.Add(Skill.Decoration);
            }
            if (player.HasSkill(Skill.Concentration) && cards.Count == player.hand.Count) {
                points++;
                skillsUsed.Add(Skill.Concentration);
            }

            if (!travelFree) movesRemaining -= dist + 1;
            if (prepared) movesRemaining -= 2;
            if (excavated) player.skillExhausted = true;

            List<Card> back = player.HasSkill(Skill.Duplication) ? cards.Where(card => card.gems.Contains(player.colorGem)).ToList() : new List<Card>();
            foreach (Card card in cards) {
                player.hand.Remove(card);
            }
            gemDiscard.AddRange(cards);
            // The cards Duplication hands back are reported as never leaving the hand: the view
            // animates each report on its own, so a card sent away and back in one order is lost.
            ReportCardsMoved(cards.Except(back).Select(card => card.id), CardLocations.HandOfPlayer(currentPlayerNum), CardLocation.DiscardPile);
            if (player.hand.Count == 0) handEmptiedOnConstructionThisTurn = true;
            if (back.Count > 0) {
                gemDiscard.RemoveAll(card => back.Contains(card));
                player.hand.AddRange(back);
                skillsUsed.Add(Skill.Duplication);
            }

            player.AddPoints(points);
            player.RecordDoorScore(points);
            player.combinedDoorCost.AddGroup(door.cost);
            doorsBuiltThisTurn++;
            if (paid.Count > 0 && paid[Gem.Diamond] == paid.Count) diamondOnlyPointsThisTurn += points;
            foreach (Skill skill in skillsUsed) {
                ReportSkillUsed(player, skill);
            }
            OnConstructionFinished?.Invoke(player, door, cardIDs, points, leftovers);
            Phase = TurnPhase.Enter;
            StartSubseq(buildDraw, false);
            return OrderLegality.Legal;
        }

        /// <summary>
        /// Gems beyond the cost that still score, as ConstructionPanel.UsableExtras counts them: a
        /// spare Warpstone, and Orichalcum on a card that also pays toward the cost.
        /// </summary>
        GemGroup UsableExtras(List<Card> cards, GemGroup cost, GemGroup paid, GemGroup leftovers, Player player) {
            GemGroup extras = new GemGroup();
            bool transmutation = player.HasSkill(Skill.Transmutation);
            if (cost[Gem.Warpstone] <= 0 && (transmutation ? leftovers[Gem.Warpstone] : paid[Gem.Warpstone]) >= 1) {
                extras.AddGem(Gem.Warpstone, 1);
            }
            if (transmutation) {
                extras[Gem.Orichalcum] = Math.Max(0, leftovers[Gem.Orichalcum]);
                return extras;
            }
            bool hasRepeatedCost = Gems.Standard.Any(gem => cost[gem] >= 2 && paid[gem] >= 1);
            foreach (Card card in cards) {
                List<Gem> gems = card.CurrentGems(this, player).ToList();
                int orichalcumCount = gems.Count(gem => gem == Gem.Orichalcum);
                if (orichalcumCount > 0 && gems.Any(gem => (cost[gem] > 0 && paid[gem] > 0) || gem == Gem.Diamond
                    || (gem == Gem.Echoglass && hasRepeatedCost) || (player.HasSkill(Skill.Specialization) && gem == player.colorGem))) {
                    extras[Gem.Orichalcum] += orichalcumCount;
                }
            }
            return extras;
        }

        /// <summary>
        /// After the new room is placed, the builder walks in (a tunnel tile leads on, to a room
        /// beyond it or nowhere).
        /// </summary>
        void EnterBuiltRoom() {
            Loc? built = map.GoFrom(tentativeMove, buildDirection);
            if (built != null && map[built.Value] != null) {
                if (trackAchievements) {
                    roomsEnteredThisTurn.Add(TentativeRoom);
                    roomsEnteredThisTurn.Add(map[built.Value]);
                }
                tentativeMove = built.Value;
                CurrentPlayer.Loc = built.Value;
            }
            map.CalculateDistancesFrom(CurrentPlayer.Loc);
            Phase = TurnPhase.Move;
        }

        /// <summary>
        /// Harmonization plays a card as two Echoglass, Purification as a Diamond, once a turn.
        /// UseSkill(-1) only drops the pending choice, which lives in the view.
        /// </summary>
        OrderLegality UseSkill(int cardID, bool onlyCheck) {
            Player player = CurrentPlayer;
            if (!player.skill.TargetsCard()) return OrderLegality.SkillPassive;
            if (cardID == -1) return OrderLegality.Legal;
            if (Phase != TurnPhase.Move && Phase != TurnPhase.Build) return OrderLegality.WrongPhase;
            if (player.skillExhausted) return OrderLegality.SkillAlreadyUsed;
            Card card = player.hand.FirstOrDefault(c => c.id == cardID);
            if (card == null) return OrderLegality.CardMissing;
            if (!onlyCheck) {
                transmogrifiedCard = card;
                transmogrifiedGems = player.HasSkill(Skill.Harmonization) ? new[] { Gem.Echoglass, Gem.Echoglass } : new[] { Gem.Diamond };
                player.skillExhausted = true;
                ReportSkillUsed(player, player.skill);
            }
            return OrderLegality.Legal;
        }

        /// <summary>
        /// Crisis: up to three cards from any hands, marked with ConsiderCards, burned with
        /// ChooseCard; the rest of the three come from the draw pile.
        /// </summary>
        OrderLegality ConsiderBurn(int[] cardIDs, bool burn, bool onlyCheck) {
            if (mode != GameMode.Crisis) return OrderLegality.WrongMode;
            if (Phase != TurnPhase.Burn) return OrderLegality.WrongPhase;
            if (cardIDs.Length > cardsBurnedPerTurn) return OrderLegality.TooManyChoices;
            if (cardIDs.Length != cardIDs.Distinct().Count()) return OrderLegality.DuplicateChoice;
            if (!cardIDs.All(id => players.Any(p => p.hand.Any(c => c.id == id)))) return OrderLegality.CardMissing;
            if (onlyCheck) return OrderLegality.Legal;
            consideredCardIDs.Clear();
            if (!burn) {
                consideredCardIDs.AddRange(cardIDs);
                return OrderLegality.Legal;
            }
            foreach (int id in cardIDs) {
                Player owner = players.First(p => p.hand.Any(c => c.id == id));
                Card card = owner.hand.First(c => c.id == id);
                owner.hand.Remove(card);
                gemBurned.Add(card);
                ReportCardsMoved(new[] { id }, CardLocations.HandOfPlayer(owner.playerNum), CardLocation.BurnPile);
            }
            if (cardIDs.Length < cardsBurnedPerTurn) {
                StartSubseq(new Subsequence(SubseqType.Burn, cardsBurnedPerTurn - cardIDs.Length), false);
            } else {
                EndTurn();
            }
            return OrderLegality.Legal;
        }
    }
}
