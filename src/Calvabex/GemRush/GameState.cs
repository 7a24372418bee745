using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calvabex.GemRush {

    /// <summary>
    /// The rules of one game. Everything changes through orders (DoOrder); random results are made
    /// only by an authoritative state, which logs them as Draw orders, so any other state fed the
    /// same orders reaches the same game. Free of UnityEngine: bots may think on a worker thread.
    /// </summary>
    public partial class GameState {

        public const int defaultTargetScore = 25;
        public const int crisisTurns = 25;
        public const int cardsBurnedPerTurn = 3;

        // The shared room-building draw; GameView compares subseq with it.
        public static readonly Subsequence buildDraw = new Subsequence(SubseqType.BuildRoom, 1);
        static readonly Subsequence skillDraw = new Subsequence(SubseqType.Skill, 1);
        static readonly Subsequence prestidigitationDraw = new Subsequence(SubseqType.Simple, 1);
        static readonly Subsequence conjurationDraw = new Subsequence(SubseqType.Simple, 3) { specialDraw = SpecialDrawAmount.DrawUpTo };
        static readonly Subsequence contemplationDraw = new Subsequence(SubseqType.Simple, 1);

        // Events
        public event Action<Order> OnOrderCompleted;
        public event Action<Order> OnOrderGenerated;
        public event Action<Order> OnOrderFollowupCompleted;
        public event Action<TurnPhase> OnBeginPhase;
        public event Action<Player> OnStartTurn;
        public event Action<Player> OnTurnComplete;
        public event Action OnGameComplete;
        public event Action<Subsequence> OnBeginSubsequence;
        public event Action<Player> OnWarp;
        public event Action<Player, Skill> OnSkillUsed;
        public event Action<Player, Loc> OnTentativeMove;
        public event Action<Player, Loc> OnRealMove;
        public event Action<IEnumerable<int>, CardLocation, CardLocation> OnCardsMoved;
        public event Action OnShuffleGems;
        public event Action<Player, Door, int[], int, GemGroup> OnConstructionFinished;
        public event Action<Player, int> OnPointsEarned;
        public event Action<Player, int> OnCardsKept;

        // Game set-up
        public List<Player> players = new List<Player>();
        public int currentPlayerNum;
        public GameMode mode;
        public int targetScore = defaultTargetScore;
        public GameSetupFlags setupFlags;
        public int turnNum = -1;
        public bool gameIsOver;
        public bool authoritative;
        public bool trackAchievements;
        public IRand rand = new SysIRand(new System.Random());
        // Non-null makes card draws come from the end of the draw pile in order (stacked decks).
        public IRand overrideRng;

        // Board and piles
        public Map map { get; private set; } = new Map();
        public Loc startingLocation = Loc.Zero;
        public CardPile gemDraw = new CardPile();
        public CardPile gemDiscard = new CardPile();
        public CardPile gemFound = new CardPile();
        public CardPile gemBurned = new CardPile();
        public List<RoomTile> tileStack = new List<RoomTile>();
        public List<RoomTile> tilesFound = new List<RoomTile>();
        public List<Skill> skillDeck = new List<Skill>(Skills.Enabled());

        // The turn
        private TurnPhase phase;
        private Loc _tentativeMove;
        public int movesRemaining;
        public Direction buildDirection;
        public Subsequence subseq;
        public SubseqPhase subseqPhase;
        public int[] prevDiscardIDs;
        public Gem[] namedGems;
        public List<int> consideredCardIDs = new List<int>();
        public Card transmogrifiedCard;
        private Gem[] transmogrifiedGems;
        private bool finalRound;
        private int setupStep;
        private int playersDealt;
        private int finishingStep;
        // Rooms whose free or move-cost ability was used this turn: each works once a turn.
        private HashSet<Loc> roomsUsedThisTurn = new HashSet<Loc>();
        private int orderDepth;

        // Achievement tracking
        public Loc? lastBuiltLoc;
        public HashSet<IRoom> roomsEnteredThisTurn = new HashSet<IRoom>();
        public int scoreAtTurnStart;
        public int doorsBuiltThisTurn;
        public int diamondOnlyPointsThisTurn;
        public bool handEmptiedOnConstructionThisTurn;

        public Player CurrentPlayer => players[currentPlayerNum];

        public TurnPhase Phase {
            get => phase;
            set {
                phase = value;
                OnBeginPhase?.Invoke(value);
            }
        }

        /// <summary>
        /// Where the current player means to go this turn; their real Loc changes only when the
        /// move is used (room ability, construction, warp, end of turn).
        /// </summary>
        public Loc tentativeMove {
            get => _tentativeMove;
            set {
                _tentativeMove = value;
                if (players.Count > 0) OnTentativeMove?.Invoke(CurrentPlayer, value);
            }
        }

        public IRoom TentativeRoom => map[tentativeMove];

        public Door DoorBeingBuilt => TentativeRoom?.GetDoor(buildDirection);

        public IEnumerable<Gem> TransmogrifiedGems => transmogrifiedGems;

        public int NextTileId {
            get {
                ReshuffleRoomTilesIfNecessary();
                return tileStack[tileStack.Count - 1].id;
            }
        }

        /// <summary>
        /// Rush: someone has reached the target, and the game ends with the last seat's turn.
        /// Crisis: the turns left are no more than the players.
        /// </summary>
        public bool InFinalRound {
            get {
                if (mode == GameMode.Crisis) return turnNum >= crisisTurns - players.Count;
                return finalRound;
            }
        }

        GameSetupFlags SkillMode => setupFlags & GameSetupFlags.SkillModeMask;

        #region Orders

        /// <summary>
        /// Applies the order if it is legal, then everything that follows without a decision
        /// (draws, when authoritative). A refused order changes nothing.
        /// </summary>
        public OrderLegality DoOrder(Order order) {
            orderDepth++;
            try {
                OrderLegality result = Process(order, false);
                // An order given from inside another (Subsequence.Warp) is part of that order: it is
                // not logged, and the outer order advances the game.
                if (result != OrderLegality.Legal || orderDepth > 1) {
                    return result;
                }
                OnOrderCompleted?.Invoke(order);
                AutoAdvance();
                OnOrderFollowupCompleted?.Invoke(order);
                return result;
            } finally {
                orderDepth--;
            }
        }

        /// <summary>
        /// The checks of DoOrder, without any effect.
        /// </summary>
        public OrderLegality CanDoOrder(Order order) {
            return Process(order, true);
        }

        OrderLegality Process(Order order, bool onlyCheck) {
            if (order == null || !Enum.IsDefined(typeof(OrderType), order.type)) {
                return OrderLegality.UnrecognizedOrder;
            }
            // The tutorial's Continue: always allowed (GameView checks it), never applied here.
            if (order.type == OrderType.AdvanceTutorial) {
                return onlyCheck ? OrderLegality.Legal : OrderLegality.UnrecognizedOrder;
            }
            if (order.args == null) order = new Order(order.type);
            int[] args = order.args;
            int argCount = ArgCount(order.type);
            if (argCount >= 0 && args.Length < argCount) return OrderLegality.TooFewChoices;
            if (argCount >= 0 && args.Length > argCount) return OrderLegality.TooManyChoices;

            // NewGame also restarts a finished game (a replay goes back to order 0).
            if (order.type == OrderType.NewGame) return NewGame(args, onlyCheck);
            if (gameIsOver) return OrderLegality.GameOver;
            if (order.type == OrderType.SetPlayerSkill) return SetPlayerSkill(args[0], (Skill)args[1], onlyCheck);
            if (subseq != null) {
                return subseq.DoOrder(this, order, onlyCheck);
            }

            switch (order.type) {
                case OrderType.ConsiderCards:
                    return ConsiderBurn(args, false, onlyCheck);
                case OrderType.UseSkill:
                    return UseSkill(args[0], onlyCheck);
            }
            switch (Phase) {
                case TurnPhase.Skill:
                    if (order.type == OrderType.Confirm) {
                        if (!onlyCheck) {
                            ReportSkillUsed(CurrentPlayer, CurrentPlayer.skill);
                            StartSubseq(prestidigitationDraw, false);
                        }
                        return OrderLegality.Legal;
                    }
                    if (order.type == OrderType.Cancel) {
                        if (!onlyCheck) Phase = TurnPhase.Discard;
                        return OrderLegality.Legal;
                    }
                    break;
                case TurnPhase.Discard:
                    if (order.type == OrderType.ChooseCard) return DiscardToLimit(args, onlyCheck);
                    break;
                case TurnPhase.Move:
                    switch (order.type) {
                        case OrderType.ChooseLocation: return ChooseLocation(order.GetArgsAsLoc(), onlyCheck);
                        case OrderType.Warp: return Warp(args[0], onlyCheck);
                        case OrderType.UseRoom: return UseRoom(onlyCheck);
                        case OrderType.Build: return Build(args[0], onlyCheck);
                        case OrderType.DefaultAction: return EndMove(onlyCheck);
                    }
                    break;
                case TurnPhase.Build:
                    switch (order.type) {
                        case OrderType.ChooseCard:
                        case OrderType.ConstructWithWarpstone:
                            return PayForDoor(args, order.type == OrderType.ConstructWithWarpstone, onlyCheck);
                        case OrderType.Cancel:
                            if (!onlyCheck) Phase = TurnPhase.Move;
                            return OrderLegality.Legal;
                    }
                    break;
                case TurnPhase.Burn:
                    if (order.type == OrderType.ChooseCard) return ConsiderBurn(args, true, onlyCheck);
                    break;
            }
            return OrderLegality.WrongPhase;
        }

        static int ArgCount(OrderType type) {
            switch (type) {
                case OrderType.ChooseLocation:
                case OrderType.SetPlayerSkill:
                    return 2;
                case OrderType.ChooseRotation:
                case OrderType.ChoosePlayer:
                case OrderType.Build:
                case OrderType.Warp:
                case OrderType.UseSkill:
                    return 1;
                default:
                    return -1;
            }
        }

        /// <summary>
        /// Logs and applies an order the authoritative state made up (a draw, or the start room's
        /// rotation).
        /// </summary>
        void Generate(Order order) {
            OnOrderGenerated?.Invoke(order);
            OrderLegality result = Process(order, false);
            if (result != OrderLegality.Legal) {
                throw new InvalidOperationException("Generated order " + order + " refused: " + result);
            }
            OnOrderCompleted?.Invoke(order);
        }

        #endregion

        #region Flow

        /// <summary>
        /// Runs every step that needs no decision: subsequence phases, draws (only an
        /// authoritative state invents them; any other waits for the Draw order), set-up, phase
        /// skips, the end of a turn and the next turn's start.
        /// </summary>
        public void AutoAdvance() {
            while (!gameIsOver && players.Count > 0) {
                if (subseq != null) {
                    subseq.AutoAdvance(this);
                    if (subseq == null) continue;
                    if (subseqPhase == SubseqPhase.Done) {
                        FinishSubseq();
                        continue;
                    }
                    Order made;
                    if (subseqPhase == SubseqPhase.Draw) {
                        if (!authoritative) return;
                        made = (Phase == TurnPhase.SetupMap && subseq == buildDraw) ? StartingTileDraw() : subseq.InventDraw(this);
                    } else if (subseqPhase == SubseqPhase.Choose && subseq == buildDraw && Phase == TurnPhase.SetupMap) {
                        if (!authoritative) return;
                        made = Order.RotateTile(0);
                    } else {
                        return;
                    }
                    Generate(made);
                    continue;
                }
                if (!AdvancePhase()) return;
            }
        }

        /// <summary>
        /// Returns false when the phase waits for a decision.
        /// </summary>
        bool AdvancePhase() {
            switch (Phase) {
                case TurnPhase.SetupMap:
                    return AdvanceSetup();
                case TurnPhase.Discard:
                    if (CurrentPlayer.hand.Count > CurrentPlayer.CurrentHandLimit) return false;
                    CurrentPlayer.prestidigitationLimit = -1;
                    CurrentPlayer.patience = false;
                    Phase = TurnPhase.Move;
                    return true;
                case TurnPhase.Enter:
                    Phase = TurnPhase.Move;
                    return true;
                case TurnPhase.FinishingOrders:
                    return AdvanceFinishing();
                case TurnPhase.Burn:
                    if (mode == GameMode.Crisis) return false;
                    EndTurn();
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Set-up: the start room, then the skills (seat order), then the starting hands, then
        /// the first turn.
        /// </summary>
        bool AdvanceSetup() {
            switch (setupStep) {
                case 0:
                    StartSubseq(buildDraw, false);
                    return true;
                case 1:
                    int next = players.FindIndex(p => p.skill == Skill.Unassigned);
                    if (next < 0) {
                        setupStep = 2;
                    } else if (next > 0 && SkillMode == GameSetupFlags.SkillModeSame) {
                        players[next].skill = players[0].skill;
                    } else {
                        currentPlayerNum = next;
                        StartSubseq(skillDraw, false);
                    }
                    return true;
                case 2:
                    if (playersDealt < players.Count) {
                        currentPlayerNum = playersDealt++;
                        // The starting hand is the hand limit: 4, or 5 with Preservation.
                        StartSubseq(new Subsequence(SubseqType.Simple, CurrentPlayer.MaxHandSize), false);
                    } else {
                        setupStep = 3;
                        currentPlayerNum = 0;
                        StartTurn();
                    }
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The start room is the top tile of the shuffled stack whose ability is a plain draw
        /// (one card or more, no discard, no chained step), so the players can stand in it and
        /// always have cards to pay a door with.
        /// </summary>
        Order StartingTileDraw() {
            ReshuffleRoomTilesIfNecessary();
            RoomTile tile = tileStack.LastOrDefault(t => t.ability != null && t.ability.drawType == SubseqType.Simple && t.ability.drawAmount >= 1
                && t.ability.specialDraw == SpecialDrawAmount.Normal && t.ability.discard == DiscardType.None && t.ability.chain == null) ?? tileStack[tileStack.Count - 1];
            return new Order(OrderType.DrawTile, tile.id);
        }

        void FinishSubseq() {
            subseq = null;
            switch (Phase) {
                case TurnPhase.SetupMap:
                    if (setupStep == 0) {
                        setupStep = 1;
                        foreach (Player player in players) {
                            player.Loc = startingLocation;
                        }
                    }
                    break;
                case TurnPhase.Skill:
                    // Prestidigitation drew one; now one more than the usual discard.
                    CurrentPlayer.prestidigitationLimit = CurrentPlayer.hand.Count - 1;
                    Phase = TurnPhase.Discard;
                    break;
                case TurnPhase.Enter:
                    EnterBuiltRoom();
                    break;
                case TurnPhase.Move:
                case TurnPhase.FinishingOrders:
                    // Abilities may have moved the player (swap, elevator, mine cart).
                    tentativeMove = CurrentPlayer.Loc;
                    map.CalculateDistancesFrom(CurrentPlayer.Loc);
                    break;
                case TurnPhase.Burn:
                    EndTurn();
                    break;
            }
        }

        void StartTurn() {
            turnNum++;
            Player player = CurrentPlayer;
            scoreAtTurnStart = player.score;
            player.cardsAtTurnStart = player.hand.Count;
            player.skillExhausted = false;
            movesRemaining = player.MovesPerTurn;
            roomsEnteredThisTurn.Clear();
            roomsUsedThisTurn.Clear();
            doorsBuiltThisTurn = 0;
            diamondOnlyPointsThisTurn = 0;
            handEmptiedOnConstructionThisTurn = false;
            lastBuiltLoc = null;
            finishingStep = 0;
            consideredCardIDs.Clear();
            tentativeMove = player.Loc;
            map.CalculateDistancesFrom(player.Loc);
            OnStartTurn?.Invoke(player);
            Phase = player.HasSkill(Skill.Prestidigitation) ? TurnPhase.Skill : TurnPhase.Discard;
        }

        /// <summary>
        /// End of turn: Conjuration, then Contemplation, then the turn's bookkeeping; Crisis then
        /// burns cards before the next turn.
        /// </summary>
        bool AdvanceFinishing() {
            Player player = CurrentPlayer;
            if (finishingStep == 0) {
                finishingStep = 1;
                if (player.HasSkill(Skill.Conjuration) && player.hand.Count < 3) {
                    ReportSkillUsed(player, Skill.Conjuration);
                    StartSubseq(conjurationDraw, false);
                }
                return true;
            }
            if (finishingStep == 1) {
                finishingStep = 2;
                if (player.HasSkill(Skill.Contemplation) && player.hand.Count > player.cardsAtTurnStart) {
                    ReportSkillUsed(player, Skill.Contemplation);
                    StartSubseq(contemplationDraw, false);
                }
                return true;
            }
            transmogrifiedCard = null;
            transmogrifiedGems = null;
            tentativeMove = player.Loc;
            player.turnsTaken++;
            int turnScore = player.score - scoreAtTurnStart;
            player.turnsScoring2plus = turnScore >= 2 ? player.turnsScoring2plus + 1 : 0;
            player.turnsScoring4plus = turnScore >= 4 ? player.turnsScoring4plus + 1 : 0;
            OnTurnComplete?.Invoke(player);
            if (mode == GameMode.Crisis) {
                consideredCardIDs.Clear();
                Phase = TurnPhase.Burn;
                return false;
            }
            EndTurn();
            return true;
        }

        /// <summary>
        /// Rush ends after the last seat's turn once someone has reached the target; Crisis ends
        /// after its 25th turn.
        /// </summary>
        void EndTurn() {
            if (mode == GameMode.Rush) {
                if (players.Any(p => p.score >= targetScore)) finalRound = true;
                if (finalRound && currentPlayerNum == players.Count - 1) {
                    GameOver();
                    return;
                }
            } else if (turnNum >= crisisTurns - 1) {
                GameOver();
                return;
            }
            currentPlayerNum = (currentPlayerNum + 1) % players.Count;
            StartTurn();
        }

        void GameOver() {
            gameIsOver = true;
            OnGameComplete?.Invoke();
        }

        #endregion

        /// <summary>
        /// A non-authoritative copy with no subscribers, for a bot to try orders on. Cards, tiles
        /// and subsequences are shared (nothing changes them); piles, players and rooms are copied.
        /// </summary>
        public GameState Copy() {
            GameState copy = (GameState)MemberwiseClone();
            foreach (FieldInfo field in typeof(GameState).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)) {
                if (typeof(Delegate).IsAssignableFrom(field.FieldType)) field.SetValue(copy, null);
            }
            copy.authoritative = false;
            copy.orderDepth = 0;
            copy.rand = new SysIRand(new System.Random());
            copy.players = new List<Player>();
            foreach (Player player in players) {
                Player seat = copy.AddPlayer(player.colorGem);
                seat.prestidigitationLimit = player.prestidigitationLimit;
                seat.hand.AddRange(player.hand);
                seat.skill = player.skill;
                seat.score = player.score;
                seat.turnsTaken = player.turnsTaken;
                seat.turnsScoring2plus = player.turnsScoring2plus;
                seat.turnsScoring4plus = player.turnsScoring4plus;
                seat.combinedDoorCost = new GemGroup(player.combinedDoorCost);
                seat.recentDoorScores = (int[])player.recentDoorScores.Clone();
                seat.skillExhausted = player.skillExhausted;
                seat.patience = player.patience;
                seat.cardsAtTurnStart = player.cardsAtTurnStart;
                seat.Loc = player.Loc;
                seat.status = player.status;
            }
            copy.map = new Map();
            foreach (KeyValuePair<Loc, IRoom> kvp in map) {
                copy.map[kvp.Key] = new Room((Room)kvp.Value) { distFromPlayer = kvp.Value.distFromPlayer, cameFrom = kvp.Value.cameFrom };
            }
            copy.gemDraw = new CardPile();
            copy.gemDraw.AddRange(gemDraw);
            copy.gemDiscard = new CardPile();
            copy.gemDiscard.AddRange(gemDiscard);
            copy.gemFound = new CardPile();
            copy.gemFound.AddRange(gemFound);
            copy.gemBurned = new CardPile();
            copy.gemBurned.AddRange(gemBurned);
            copy.tileStack = new List<RoomTile>(tileStack);
            copy.tilesFound = new List<RoomTile>(tilesFound);
            copy.skillDeck = new List<Skill>(skillDeck);
            copy.consideredCardIDs = new List<int>(consideredCardIDs);
            copy.roomsUsedThisTurn = new HashSet<Loc>(roomsUsedThisTurn);
            copy.roomsEnteredThisTurn = new HashSet<IRoom>(roomsEnteredThisTurn);
            return copy;
        }

        /// <summary>
        /// Seats a player whose moves and points reach this state's events.
        /// </summary>
        Player AddPlayer(Gem color) {
            var player = new Player(color, players.Count);
            player.OnPlayerMoved += moved => OnRealMove?.Invoke(moved, moved.Loc);
            player.OnPointsEarned += (earner, amount) => OnPointsEarned?.Invoke(earner, amount);
            players.Add(player);
            return player;
        }

        #region Reports and helpers used by Subsequence

        public void StartSubseq(Subsequence s, bool chained) {
            // Subsequence.Start takes a System.Random it doesn't use; draws go through rand.
            s.Start(this, null);
            OnBeginSubsequence?.Invoke(s);
        }

        /// <summary>
        /// An empty stack is refilled with every tile that is neither on the map nor in hand, so
        /// every state holds the same tiles (draws are looked up by id).
        /// </summary>
        public void ReshuffleRoomTilesIfNecessary() {
            if (tileStack.Count > 0) return;
            var inUse = new HashSet<RoomTile>(tilesFound);
            foreach (KeyValuePair<Loc, IRoom> kvp in map) {
                inUse.Add(kvp.Value.Tile);
            }
            tileStack.AddRange(RoomTiles.deck.Where(tile => !inUse.Contains(tile)));
            tileStack.Shuffle(rand);
        }

        public void ReportCardsMoved(IEnumerable<int> cardIDs, CardLocation from, CardLocation to) {
            // A copy: callers clear their piles before the view reads the ids.
            OnCardsMoved?.Invoke(cardIDs.ToArray(), from, to);
        }

        public void ReportShuffleGems() {
            OnShuffleGems?.Invoke();
        }

        public void ReportSkillUsed(Player player, Skill skill) {
            OnSkillUsed?.Invoke(player, skill);
        }

        public void EchoCardsKept(Player player, int count) {
            OnCardsKept?.Invoke(player, count);
        }

        #endregion
    }
}
