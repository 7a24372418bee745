/*
 * Plays GameState games by orders alone and checks how they end, that cards are conserved, that a
 * saved order log replays, that illegal orders are refused, the start room and door payment. Start
 * sets up a seeded game the way the view does, and it subscribes a list to OnOrderCompleted so
 * that every completed order is logged from NewGame on; that log is what gets saved and replayed.
 * LegalOrders builds a fixed candidate list and keeps what CanDoOrder accepts, and Pick chooses
 * from it with its own seeded Random, so each run is repeatable. Snapshot reduces a state to a
 * string, so two states are compared by comparing strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Calvabex;
using Calvabex.GemRush;
using Xunit;

namespace GemRush.Tests {
    // RoomTiles.deck is static, so these share the collection of the other tests that load it.
    [Collection("Engine")]
    public class GameStateTests {
        /// <summary>
        /// xUnit builds a new instance for each test, so the room deck is reloaded before every
        /// test.
        /// </summary>
        public GameStateTests() {
            RoomTiles.LoadFromString(GameViewScene.DataFile("RoomTiles.csv"));
        }

        // As GameView.StartGame: NewGame and skill orders on a plain state, then authoritative.
        internal static GameState Start(Order newGame, List<Order> log, int seed, params Skill[] skills) {
            // A seeded rand makes the game's draws the same on each run for a given seed.
            var gs = new GameState { rand = new SysIRand(new Random(seed)) };
            // Subscribed before NewGame, so the log starts at order 0 and can rebuild the game on
            // its own.
            gs.OnOrderCompleted += log.Add;
            Assert.Equal(OrderLegality.Legal, gs.DoOrder(newGame));
            for (int i = 0; i < skills.Length; i++) {
                Assert.Equal(OrderLegality.Legal, gs.DoOrder(Order.SetPlayerSkill(i, skills[i])));
            }
            // Setup orders run on a plain state first; only after them is the state made
            // authoritative and advanced.
            gs.authoritative = true;
            gs.AutoAdvance();
            return gs;
        }

        /// <summary>
        /// With up to 8 ids this gives every subset by bitmask, for example ids {4,7} give [], [4],
        /// [7], [4,7]. With more ids it gives only the n+1 prefixes, so 9 ids give 10 arrays
        /// instead of 512.
        /// </summary>
        internal static IEnumerable<int[]> Subsets(IList<int> ids) {
            if (ids.Count > 8) return Enumerable.Range(0, ids.Count + 1).Select(k => ids.Take(k).ToArray());
            return Enumerable.Range(0, 1 << ids.Count).Select(m => ids.Where((id, i) => (m & (1 << i)) != 0).ToArray());
        }

        // The legal orders among these, in this order (pay, keep, build...).
        internal static List<Order> LegalOrders(GameState gs) {
            var cands = new List<Order>();
            // Rotations 0 to 3.
            cands.AddRange(Enumerable.Range(0, 4).Select(Order.RotateTile));
            cands.AddRange(Subsets(gs.CurrentPlayer.hand.Select(c => c.id).ToList()).Select(s => new Order(OrderType.ChooseCard, s)));
            cands.AddRange(Subsets(gs.gemFound.Select(c => c.id).ToList()).Select(s => new Order(OrderType.ChooseCard, s)));
            cands.Add(new Order(OrderType.ChooseCard, gs.tilesFound.Select(t => t.id)));
            // Each gem is named alone and paired with the gem after it; the index wraps mod 11, so
            // gem 10 pairs with gem 0.
            cands.AddRange(Gems.All.SelectMany(g => new[] { new Order(OrderType.NameGems, (int)g), new Order(OrderType.NameGems, (int)g, ((int)g + 1) % 11) }));
            cands.AddRange(EnumUtil.GetValues<Direction>().Select(Order.BuildInDir));
            cands.Add(Order.UseRoom);
            // Both the placed rooms and the open build sites are candidate targets.
            cands.AddRange(gs.map.Select(kvp => kvp.Key).Concat(gs.map.AllBuildSites()).Select(Order.ToLoc));
            cands.AddRange(gs.players.Select(p => new Order(OrderType.ChoosePlayer, p.playerNum)));
            cands.AddRange(new[] { new Order(OrderType.Confirm), new Order(OrderType.Cancel), Order.DefaultAction });
            var legal = cands.Where(o => gs.CanDoOrder(o) == OrderLegality.Legal).ToList();
            // Every reached state must offer some legal order, or the random game would stall
            // here.
            Assert.NotEmpty(legal);
            return legal;
        }

        // Whether the hand pays for the door this Build order opens (tried on a copy of the game).
        static bool Payable(GameState gs, Order build) {
            // Tried on a copy so that the build and the payment check leave the live game as it
            // was.
            GameState copy = gs.Copy();
            // The build counts as payable if, after it, some subset of the hand is accepted as a
            // ChooseCard.
            return copy.DoOrder(build) == OrderLegality.Legal
                && Subsets(copy.CurrentPlayer.hand.Select(c => c.id).ToList()).Any(ids => copy.CanDoOrder(new Order(OrderType.ChooseCard, ids)) == OrderLegality.Legal);
        }

        // A player that picks a legal order: mostly a door its hand pays for, else the room's ability, else
        // the first of these (pay, keep, rotate), now and then ending its move or anything legal.
        static Order Pick(GameState gs, Random rnd) {
            var legal = LegalOrders(gs);
            double roll = rnd.NextDouble();
            // With a payable build and roll < 0.8 the build is taken. Otherwise, roll < 0.1 takes
            // DefaultAction, then roll < 0.6 takes UseRoom when legal. For example roll 0.05 with
            // no payable build gives DefaultAction if it is legal, and roll 0.5 gives UseRoom if
            // it is legal.
            Order build = legal.FirstOrDefault(o => o.type == OrderType.Build && Payable(gs, o));
            if (build != null && roll < 0.8) return build;
            if (roll < 0.1 && legal.Contains(Order.DefaultAction)) return Order.DefaultAction;
            if (roll < 0.6 && legal.Contains(Order.UseRoom)) return Order.UseRoom;
            // Builds other than the payable one are dropped so that the fallbacks never open a
            // door the hand can't pay.
            legal.RemoveAll(o => o.type == OrderType.Build && o != build);
            // Below 0.8 the first candidate in LegalOrders' order is taken (rotation, then hand
            // payment, then found cards); from 0.8 up, any remaining order is taken.
            return roll < 0.8 ? legal[0] : legal[rnd.Next(legal.Count)];
        }

        static void PlayOrders(GameState gs, int seed, int maxOrders) {
            var rnd = new Random(seed);
            // Stops when the game is over or after maxOrders orders.
            for (int i = 0; i < maxOrders && !gs.gameIsOver; i++) {
                Order order = Pick(gs, rnd);
                Assert.Equal(OrderLegality.Legal, gs.DoOrder(order));
            }
        }

        /// <summary>
        /// The map is sorted by x then y, so the string doesn't depend on the map's enumeration
        /// order.
        /// </summary>
        internal static string Snapshot(GameState gs) {
            return string.Join(" | ", gs.players.Select(p => p.score + " " + p.skill + " " + p.Loc + " [" + string.Join(",", p.hand.Select(c => c.id)) + "]"))
                + " | " + string.Join(" ", gs.map.OrderBy(kvp => kvp.Key.x).ThenBy(kvp => kvp.Key.y).Select(kvp => kvp.Key + "=" + kvp.Value.Tile.id + "/" + kvp.Value.tileRotation))
                + " | " + gs.currentPlayerNum + " " + gs.turnNum + " " + gs.Phase + " " + gs.subseq?.drawType + " " + gs.subseqPhase + " " + gs.tentativeMove + " " + gs.movesRemaining
                + " | " + gs.gemDraw.Count + " " + string.Join(",", gs.gemDiscard.Select(c => c.id)) + " " + gs.gemBurned.Count + " " + gs.tileStack.Count;
        }

        [Fact]
        public void RushGameIsPlayedByOrdersUntilTheRoundInWhichSomeoneReachesTheTarget() {
            var log = new List<Order>();
            // A Rush game to 3 points with three seats. Seat 0 is given Unassigned, seat 1
            // Purification and seat 2 no skill order.
            GameState gs = Start(Order.NewGame(GameMode.Rush, 3, new[] { Gem.Electrum, Gem.Soulstone, Gem.FireRuby }, (int)GameSetupFlags.SkillModeCustom), log, 1, Skill.Unassigned, Skill.Purification);
            // Unassigned is replaced by some skill, while a seat with no skill order ends with
            // None.
            Assert.NotEqual(Skill.Unassigned, gs.players[0].skill);
            Assert.Equal(new[] { Skill.Purification, Skill.None }, gs.players.Skip(1).Select(p => p.skill));
            Assert.All(gs.players, p => Assert.Equal(4, p.hand.Count));
            int gameEnds = 0;
            gs.OnGameComplete += () => gameEnds++;

            // 20000 orders is only a cap; the game is expected to end well before it.
            PlayOrders(gs, 1, 20000);

            Assert.True(gs.gameIsOver);
            Assert.Equal(1, gameEnds);
            Assert.True(gs.players.Max(p => p.score) >= 3);
            // The round is played out, so the game ends on the last of the three seats.
            Assert.Equal(2, gs.currentPlayerNum);
            // After the end, every order is refused with GameOver.
            Assert.Equal(OrderLegality.GameOver, gs.DoOrder(Order.DefaultAction));
        }

        [Fact]
        public void CrisisGameLastsTwentyFiveTurnsBurningThreeCardsEach() {
            var log = new List<Order>();
            GameState gs = Start(Order.NewGame(GameMode.Crisis, new[] { Gem.Obsidian, Gem.StarTear }, (int)GameSetupFlags.SkillModeSame), log, 2);
            Assert.Equal(gs.players[0].skill, gs.players[1].skill);

            PlayOrders(gs, 2, 20000);

            Assert.True(gs.gameIsOver);
            // Turns are counted from 0, so turnNum 24 is the 25th turn.
            Assert.Equal(24, gs.turnNum);
            // 25 turns of 3 burned cards each gives 75.
            Assert.Equal(75, gs.gemBurned.Count);
            // Every card in the deck is in exactly one of draw, discard, burned or a hand.
            Assert.Equal(Cards.deck.Count, gs.gemDraw.Count + gs.gemDiscard.Count + gs.gemBurned.Count + gs.players.Sum(p => p.hand.Count));
        }

        [Fact]
        public void SavedOrdersReplayToTheSameStateAndAgainInPlace() {
            var log = new List<Order>();
            GameState gs = Start(Order.NewGame(GameMode.Rush, new[] { Gem.RawHope, Gem.Permafrost }), log, 3);
            PlayOrders(gs, 3, 400);

            // Saved as LocalSave writes GemRushSave.orders, and read back.
            var stream = new MemoryStream();
#pragma warning disable SYSLIB0011
            // A BinaryFormatter round trip like the save file's; the list comparison below relies
            // on Order equality.
            new BinaryFormatter().Serialize(stream, log);
            stream.Position = 0;
            var saved = (List<Order>)new BinaryFormatter().Deserialize(stream);
#pragma warning restore SYSLIB0011
            Assert.Equal(log, saved);

            // As GameView.LoadLocalSave: replayed on a plain state, then made authoritative.
            var loaded = new GameState();
            foreach (Order order in saved) {
                Assert.Equal(OrderLegality.Legal, loaded.DoOrder(order));
            }
            loaded.authoritative = true;
            loaded.AutoAdvance();
            Assert.Equal(Snapshot(gs), Snapshot(loaded));

            // A replay jump back goes to order 0 on the live state, whose map GameView watches.
            Map map = gs.map;
            // Made non-authoritative before replaying in place, as the loaded state was before its
            // replay.
            gs.authoritative = false;
            foreach (Order order in saved) {
                Assert.Equal(OrderLegality.Legal, gs.DoOrder(order));
            }
            // The replay rebuilds inside the existing Map object rather than replacing it.
            Assert.Same(map, gs.map);
            Assert.Equal(Snapshot(loaded), Snapshot(gs));
        }

        [Fact]
        public void IllegalOrdersAreRefusedWithTheirReasonAndChangeNothing() {
            var log = new List<Order>();
            GameState gs = Start(Order.NewGame(GameMode.Rush, new[] { Gem.Electrum, Gem.Soulstone }, (int)GameSetupFlags.SkillModeNone), log, 4);
            Assert.Equal(TurnPhase.Move, gs.Phase);
            // If every direction has a door, FirstOrDefault returns the enum's default value, so
            // the NoDoor case is added only after the check below.
            Direction noDoor = EnumUtil.GetValues<Direction>().FirstOrDefault(d => gs.TentativeRoom.GetDoor(d) == null);
            int handCard = gs.CurrentPlayer.hand[0].id;
            var refused = new List<(Order, OrderLegality)> {
                (new Order(OrderType.ChooseCard, handCard), OrderLegality.WrongPhase),
                (Order.ToLoc(new Loc(50, 50)), OrderLegality.NoRoom),
                (new Order(OrderType.UseSkill, handCard), OrderLegality.SkillPassive),
                (new Order(OrderType.ConsiderCards, handCard), OrderLegality.WrongMode),
                (new Order(OrderType.ChooseRotation), OrderLegality.TooFewChoices),
                (Order.SetPlayerSkill(0, Skill.Divination), OrderLegality.WrongPhase),
                (new Order((OrderType)99), OrderLegality.UnrecognizedOrder),
            };
            if (gs.TentativeRoom.GetDoor(noDoor) == null) refused.Add((Order.BuildInDir(noDoor), OrderLegality.NoDoor));
            // The snapshot and log count taken before are compared at the end: a refused order
            // must change neither.
            string before = Snapshot(gs);
            int logged = log.Count;
            foreach (var (order, legality) in refused) {
                // CanDoOrder and DoOrder must give the same reason.
                Assert.Equal(legality, gs.CanDoOrder(order));
                Assert.Equal(legality, gs.DoOrder(order));
            }
            Assert.Equal(before, Snapshot(gs));
            Assert.Equal(logged, log.Count);
        }

        [Fact]
        public void TheStartRoomIsThePlainDrawOnTopOfTheStack() {
            var starts = new HashSet<string>();
            // Over 100 seeds, the start room's name is always one of the three expected names.
            for (int seed = 0; seed < 100; seed++) {
                GameState gs = Start(Order.NewGame(GameMode.Rush, new[] { Gem.Electrum, Gem.Soulstone }), new List<Order>(), seed);
                starts.Add(gs.map.Single().Value.Tile.name);
            }
            Assert.Equal(new[] { "Dark Pit", "Mine Shaft", "Workshop" }, starts.OrderBy(n => n));
        }

        [Fact]
        public void DoorIsPaidWithItsGemsAndAWarpstoneBeyondTheMovesLeft() {
            var log = new List<Order>();
            GameState gs = Start(Order.NewGame(GameMode.Rush, new[] { Gem.Electrum, Gem.Soulstone }, (int)GameSetupFlags.SkillModeNone), log, 5);
            Player player = gs.CurrentPlayer;
            Loc start = player.Loc;
            // The first direction where the start room has a door and GoFrom finds a place beyond
            // it.
            Direction dir = EnumUtil.GetValues<Direction>().First(d => gs.TentativeRoom.GetDoor(d) != null && gs.map.GoFrom(start, d) != null);
            Door door = gs.TentativeRoom.GetDoor(dir);
            // A hand of one single-gem card per gem of the cost, plus a Warpstone card.
            player.hand.Clear();
            foreach (Gem gem in door.cost) {
                // Each cost gem gets a distinct single-gem card from the deck.
                player.hand.Add(Cards.deck.First(c => c.gems.SequenceEqual(new[] { gem }) && !player.hand.Contains(c)));
            }
            Card warpstone = Cards.deck.First(c => c.gems.SequenceEqual(new[] { Gem.Warpstone }));
            player.hand.Add(warpstone);
            int[] exact = player.hand.Where(c => c != warpstone).Select(c => c.id).ToArray();
            // With no moves left, the Warpstone is needed on top of the door's own cost.
            gs.movesRemaining = 0;
            // A room tile on top of the stack, not a tunnel that would lead on.
            gs.tileStack.Sort((a, b) => (a.tunnel == Tunnel.None).CompareTo(b.tunnel == Tunnel.None));

            Assert.Equal(OrderLegality.Legal, gs.DoOrder(Order.BuildInDir(dir)));
            // The exact gem cost without the Warpstone is refused.
            Assert.Equal(OrderLegality.GemsInsufficient, gs.DoOrder(new Order(OrderType.ChooseCard, exact)));
            Assert.Equal(OrderLegality.Legal, gs.DoOrder(new Order(OrderType.ChooseCard, exact.Append(warpstone.id))));
            Assert.Equal(door.points, player.score);
            Assert.Empty(player.hand);
            Assert.Equal(TurnPhase.Enter, gs.Phase);
            // The drawn room waits for its rotation: keeping no card doesn't skip its placement.
            string waiting = Snapshot(gs);
            // A ChooseCard with no cards is refused while the drawn room still waits for its
            // rotation, and the state is unchanged.
            Assert.Equal(OrderLegality.SubsequenceType, gs.DoOrder(new Order(OrderType.ChooseCard)));
            Assert.Equal(waiting, Snapshot(gs));
            // Takes the first rotation the room accepts.
            int rotation = Enumerable.Range(0, 4).First(r => gs.CanDoOrder(Order.RotateTile(r)) == OrderLegality.Legal);
            Assert.Equal(OrderLegality.Legal, gs.DoOrder(Order.RotateTile(rotation)));
            Assert.Equal(TurnPhase.Move, gs.Phase);
            Assert.NotEqual(start, player.Loc);
            Assert.Equal(player.Loc, gs.tentativeMove);
            // The player has moved into the new room and no moves remain.
            Assert.Equal(0, gs.movesRemaining);
        }
    }
}
