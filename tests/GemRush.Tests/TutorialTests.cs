using System.Linq;
using Calvabex.GemRush;
using TMPro;
using UnityEngine;
using Xunit;

namespace GemRush.Tests {
    [Collection("Engine")]
    public class TutorialTests {
        readonly GameState gs = new GameState();
        readonly Tutorial tutorial;

        // The scene's Tutorial and room loader, then GameView.StartTutorial's calls.
        public TutorialTests() {
            StandInHost.Reset();
            RulesBasicsTests.LoadShippedRooms();
            tutorial = new GameObject("Tutorial").AddComponent<Tutorial>();
            tutorial.steps = new TextAsset(GameViewScene.DataFile("Tutorial.txt"));
            tutorial.window = new GameObject("Window").AddComponent<HideActive>();
            tutorial.instruction = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            tutorial.continueButton = new GameObject("Continue");

            tutorial.Begin();
            gs.trackAchievements = true;
            gs.authoritative = true;
            gs.StartTutorialGame();
        }

        // GameView.TryOrder's tutorial branch: null when the order went through, else the message shown.
        string TryOrder(Order order) {
            if (gs.CanDoOrder(order) != OrderLegality.Legal) return "illegal";
            if (!tutorial.OrderAllowed(order)) {
                return tutorial.ExpectedOrderType() == OrderType.AdvanceTutorial ? "Click \"Continue\" to proceed" : "Follow the tutorial instructions";
            }
            tutorial.AdvanceWithOrder(order);
            if (order.type == OrderType.AdvanceTutorial) return null;
            return gs.DoOrder(order) == OrderLegality.Legal ? null : "refused";
        }

        [Fact]
        public void TheTutorialIsPlayedThroughByItsOwnSteps() {
            while (!tutorial.TutorialIsOver()) {
                Order step = tutorial.requiredOrders[tutorial.currentStep];
                Assert.Equal(step.type == OrderType.AdvanceTutorial, tutorial.continueButton.activeSelf);
                Assert.Null(TryOrder(new Order(step.type, step.args.ToArray())));
            }
            // Fire Ruby built the Workshop and used it, then Obsidian walked there and used it.
            Assert.Equal(new[] { 2, 1 }, gs.players.Select(p => p.score));
            Assert.Equal(2, gs.map.Count());
            Assert.Equal(0, gs.currentPlayerNum);
            Assert.True(tutorial.window.Hidden);
            // After the tutorial, the game goes on.
            Assert.Null(TryOrder(Order.DefaultAction));
        }

        [Fact]
        public void AnUnexpectedOrderIsRefusedWithoutChangingTheGame() {
            // Walking into the room is legal, but the first step is read and continued.
            Assert.Equal("Click \"Continue\" to proceed", TryOrder(Order.DefaultAction));
            Assert.Null(TryOrder(new Order(OrderType.AdvanceTutorial)));
            Assert.Null(TryOrder(new Order(OrderType.AdvanceTutorial)));
            // Building east instead of north.
            Assert.Equal("Follow the tutorial instructions", TryOrder(Order.BuildInDir(Direction.East)));
            Assert.Equal("Follow the tutorial instructions", TryOrder(new Order(OrderType.AdvanceTutorial)));
            Assert.Equal(2, tutorial.currentStep);
            Assert.Equal(TurnPhase.Move, gs.Phase);
            Assert.Equal(0, gs.turnNum);
            Assert.Single(gs.map);
            Assert.Null(TryOrder(Order.BuildInDir(Direction.North)));
        }
    }
}
