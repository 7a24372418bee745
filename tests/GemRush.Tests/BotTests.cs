/*
 * Plays games on the shipped rooms through the bots, the way GameView's loop does. A bot must
 * finish thinking inside BeginThink, its preferred moves are applied one by one, and each must be
 * legal. No preferred move may be a draw order. One test runs a four-seat hotseat game, one seat
 * per bot level, to its end in both Rush and Crisis. The other follows a seeded Adept bot until it
 * has discarded and built, checking that it answers the payment and the rotation with one order
 * each.
 */
using System.Collections.Generic;
using System.Linq;
using Calvabex;
using Calvabex.GemRush;
using Calvabex.GemRush.AI;
using UnityEngine;
using Xunit;

namespace GemRush.Tests {
    [Collection("Engine")]
    public class BotTests {
        public BotTests() {
            StandInHost.Reset();
            RulesBasicsTests.LoadShippedRooms();
        }

        static GameState NewGame(GameMode mode, int targetScore, params Gem[] colors) {
            return GameStateTests.Start(Order.NewGame(mode, targetScore, colors, (int)GameSetupFlags.SkillModeNormal), new List<Order>(), targetScore + colors.Length);
        }

        // GameView's bot loop: the current seat's bot thinks, and its orders are applied one by one.
        static List<Order> Think(IBot bot, GameState gs) {
            // moves stays null unless the callback runs inside BeginThink; Thinking must already
            // be false, or else moves.Count would throw.
            List<Order> moves = null;
            bot.BeginThink(gs, 0, b => moves = b.PreferredMoves.ToList());
            Assert.False(bot.Thinking);
            Assert.True(moves.Count > 0, "Bot couldn't make up its mind in " + gs.Phase + "/" + (gs.subseq == null ? "-" : gs.subseqPhase.ToString()));
            Assert.DoesNotContain(moves, o => o.type == OrderType.DrawCard || o.type == OrderType.DrawTile || o.type == OrderType.DrawSkill);
            return moves;
        }

        static void PlayOut(GameState gs, ControlManager controls) {
            // Each pass asks the current seat's bot once and applies all of its orders; the seat
            // may change between passes, and 3000 passes count as a game that never ends.
            for (int thinks = 0; !gs.gameIsOver; thinks++) {
                Assert.True(thinks < 3000, "game doesn't end");
                IBot bot = controls.GetBot(controls.controllerForPlayer[gs.currentPlayerNum]);
                foreach (Order order in Think(bot, gs)) {
                    Assert.Equal(OrderLegality.Legal, gs.DoOrder(order));
                }
            }
        }

        [Theory]
        [InlineData(GameMode.Rush)]
        [InlineData(GameMode.Crisis)]
        public void BotsOfEveryLevelPlayAGameToTheEnd(GameMode mode) {
            var controls = new ControlManager();
            // Four seats, each at a different bot level, so every level plays in the same game.
            controls.InitHotseat(new[] { PlayerControlType.BotNeophyte, PlayerControlType.BotApprentice,
                PlayerControlType.BotJourneyman, PlayerControlType.BotAdept });
            GameState gs = NewGame(mode, 6, Gem.FireRuby, Gem.Obsidian, Gem.Electrum, Gem.StarTear);
            PlayOut(gs, controls);
            // Rush ends once a player reaches the target of 6; Crisis ends with turnNum one below
            // GameState.crisisTurns.
            if (mode == GameMode.Rush) Assert.Contains(gs.players, p => p.score >= 6);
            else Assert.Equal(GameState.crisisTurns - 1, gs.turnNum);
        }

        [Fact]
        public void ABotAnswersADiscardAPaymentAndARotation() {
            GameState gs = NewGame(GameMode.Rush, 0, Gem.FireRuby, Gem.Obsidian);
            // The fixed seed of 7 makes the Adept bot's choices repeat from run to run.
            IBot bot = BotFactory.CreateBot(BotFactory.AdeptBotID, new SysIRand(new System.Random(7)));
            bool discarded = false, built = false;
            // Runs until the bot has both discarded and built, failing after 1000 thinks or if the
            // game ends first.
            for (int thinks = 0; !(discarded && built); thinks++) {
                Assert.True(thinks < 1000 && !gs.gameIsOver, "no discard or no build");
                Player player = gs.CurrentPlayer;
                // Taken before the bot thinks, so it is the number of cards the discard must pick:
                // 9 cards in hand with a limit of 7 gives 2.
                int excess = player.hand.Count - player.CurrentHandLimit;
                bool discarding = gs.Phase == TurnPhase.Discard;
                List<Order> moves = Think(bot, gs);
                if (discarding) {
                    Assert.Equal(OrderType.ChooseCard, moves.Single().type);
                    Assert.Equal(excess, moves[0].args.Length);
                    discarded = true;
                }
                int build = moves.FindIndex(o => o.type == OrderType.Build);
                if (build >= 0 && !built) {
                    // Stop where a player has to pay, as after a click on a door, and ask again.
                    moves = moves.Take(build + 1).ToList();
                    moves.ForEach(o => Assert.Equal(OrderLegality.Legal, gs.DoOrder(o)));
                    Assert.Equal(TurnPhase.Build, gs.Phase);
                    int rooms = gs.map.Count();
                    // Asked again in the Build phase, the bot answers with a single payment,
                    // either cards or a warpstone, and paying moves the game on to Enter.
                    Order pay = Think(bot, gs).Single();
                    Assert.Contains(pay.type, new[] { OrderType.ChooseCard, OrderType.ConstructWithWarpstone });
                    Assert.Equal(OrderLegality.Legal, gs.DoOrder(pay));
                    Assert.Equal(TurnPhase.Enter, gs.Phase);
                    // Then comes the rotation; choosing it places the room, adding one to the map,
                    // and the turn stays with the same player.
                    Order rotate = Think(bot, gs).Single();
                    Assert.Equal(OrderType.ChooseRotation, rotate.type);
                    Assert.Equal(OrderLegality.Legal, gs.DoOrder(rotate));
                    Assert.Equal(rooms + 1, gs.map.Count());
                    Assert.Equal(player, gs.CurrentPlayer);
                    built = true;
                    // Skips applying the rest of this think's moves, which were dropped after the
                    // Build.
                    continue;
                }
                // Otherwise every order of the think is applied in turn, including the discard.
                moves.ForEach(o => Assert.Equal(OrderLegality.Legal, gs.DoOrder(o)));
            }
        }
    }
}
