using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calvabex;
using Calvabex.GemRush;
using Calvabex.GemRush.AI;
using UnityEngine;
using Xunit;
using static GemRush.Tests.GameStateTests;

// GameView's jobs in the game board's scene: hotseat games played by the orders TryOrder sends, the local
// save and its resume, the replay, and the tutorial.
[Collection("Engine")]
public class GameViewTests {
	// Hotseat play until the game ends or has run maxTurns (failing past 20 plans a turn): in Rush the switch button
	// hides the last seat's hand and the switch panel then shows the seat whose turn it is; that seat sends the
	// orders a Neophyte bot plans for it, or in Crisis burns from the deck with the burn button.
	static void Play(GameViewScene scene, int seed, int maxTurns) {
		IBot chooser = BotFactory.CreateBot(BotFactory.NeophyteBotID, new SysIRand(new System.Random(seed)));
		GameView gv = scene.view;
		GameState gs = scene.State;
		for (int plans = 0; !gs.gameIsOver && gs.turnNum <= maxTurns; plans++) {
			Assert.True(plans < 20 * maxTurns, "the game doesn't go on");
			if (!gv.ClientHasControl) {
				Assert.True(gv.viewpointSwitchButton.activeSelf);
				gv.AllowViewpointChange();
				Assert.Equal(-1, gv.ViewpointPlayerNum);
				Assert.True(gv.switchViewpointPanel.Open);
				gv.AllowViewpointChange();
			}
			Assert.True(gv.ClientHasControl);
			if (gs.Phase == TurnPhase.Burn && gs.subseq == null) {
				Assert.True(gv.burnButton.activeSelf);
				int burned = gs.gemBurned.Count;
				gv.BurnConsideredCards();
				Assert.Equal(burned + GameState.cardsBurnedPerTurn, gs.gemBurned.Count);
				Settle(gv);
				continue;
			}
			List<Order> plan = null;
			chooser.BeginThink(gs, 0, b => plan = b.PreferredMoves.ToList());
			foreach (Order order in plan) {
				Assert.Equal(OrderLegality.Legal, gv.TryOrder(order));
				Settle(gv);
			}
		}
	}

	// The next order waits for the cards to reach their places, as the bot loop does.
	static void Settle(GameView gv) {
		StandInHost.Frame();
		while (Time.realtimeSinceStartup <= gv.cardAreaManager.AnimationFinishTime) StandInHost.Frame(0.1f);
	}

	static PlayerControlType[] Humans(int seats) {
		return Enumerable.Repeat(PlayerControlType.LocalHuman, seats).ToArray();
	}

	// The board shows the game's rooms and the hands of the seats.
	static void AssertViewsMatch(GameViewScene scene) {
		GameState gs = scene.State;
		GameView gv = scene.view;
		StandInHost.RunUntil(() => false, 1f);
		Assert.Equal(gs.map.Count(), gv.mapView.rooms.Count);
		foreach (var kv in gs.map) Assert.Same(kv.Value, gv.mapView.rooms[kv.Key].GameRoom);
		foreach (DwarfStatus dwarf in gv.playerList.dwarfDisplays.Where(d => d.gameObject.activeSelf && d.playerNum >= 0)) {
			Assert.Equal(gs.players[dwarf.playerNum].hand.Select(c => c.id).OrderBy(id => id), dwarf.hand.Cards().Select(c => c.id).OrderBy(id => id));
		}
		Assert.Equal("", scene.errors.ToString());
	}

	static void StartRush(GameViewScene scene, int seats, int target = 3) {
		var gems = new[] { Gem.Electrum, Gem.Soulstone, Gem.FireRuby }.Take(seats);
		scene.view.StartGame(Order.NewGame(GameMode.Rush, target, gems, (int)GameSetupFlags.SkillModeNormal), Humans(seats));
	}

	[Fact]
	public void AHotseatRushGameIsPlayedToItsEndOnTheBoard() {
		var scene = new GameViewScene();
		StartRush(scene, 3);
		Play(scene, 0, 150);
		Assert.True(scene.State.gameIsOver);
		Assert.True(scene.State.players.Max(p => p.score) >= 3);
		Assert.Equal(2, scene.State.currentPlayerNum);
		StandInHost.Frame();
		Assert.True(scene.view.winRushPanel.Open);
		Assert.Equal(OrderLegality.GameOver, scene.view.TryOrder(Order.DefaultAction));
		Assert.Equal("The game has ended", scene.Message);
		AssertViewsMatch(scene);
	}

	[Fact]
	public void TheBoundKeysOpenAndCloseThePauseMenuAndEnlargeTheUI() {
		var scene = new GameViewScene();
		StartRush(scene, 2);
		// The main menu closed, as the lobby leaves it once the game starts.
		scene.mainMenu.Hide();
		StandInHost.Frame();
		PauseMenu menu = scene.view.pauseMenu;
		Pref<bool> enlarge = PrefManager.Get<bool>("UI.Enlarge");
		bool enlarged = enlarge.Value;
		Assert.True(menu.Hidden);
		foreach (bool hidden in new[] { false, true }) {
			StandInHost.PressKey(Rewired.Player.keyboardMap["UIMenu"]);
			StandInHost.Frame();
			Assert.Equal(hidden, menu.Hidden);
		}
		StandInHost.PressKey(Rewired.Player.keyboardMap["SizeUI"]);
		StandInHost.Frame();
		Assert.Equal(!enlarged, enlarge.Value);

		// While a dialog's text field has focus the keys type; once the dialog closes they work again.
		new GameObject("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
		var dialog = new GameObject("Dialog");
		dialog.AddComponent<RewiredKeyboardFilter>();
		var field = new GameObject("Field").AddComponent<TMPro.TMP_InputField>();
		field.transform.SetParent(dialog.transform);
		field.ActivateInputField();
		foreach (bool open in new[] { true, false }) {
			dialog.SetActive(open);
			StandInHost.Frame();
			StandInHost.PressKey(Rewired.Player.keyboardMap["SizeUI"]);
			StandInHost.Frame();
			Assert.Equal(open ? !enlarged : enlarged, enlarge.Value);
		}
		Assert.Equal("", scene.errors.ToString());
	}

	[Fact]
	public void AHotseatCrisisGameIsPlayedToItsEndOnTheBoard() {
		var scene = new GameViewScene();
		scene.view.StartGame(Order.NewGame(GameMode.Crisis, new[] { Gem.Obsidian, Gem.StarTear }, (int)GameSetupFlags.SkillModeSame), Humans(2));
		Play(scene, 2, 30);
		Assert.True(scene.State.gameIsOver);
		Assert.Equal(24, scene.State.turnNum);
		Assert.Equal(75, scene.State.gemBurned.Count);
		StandInHost.Frame();
		Assert.True(scene.view.winCrisisPanel.Open);
		AssertViewsMatch(scene);
	}

	[Fact]
	public void TheCardsDuplicationHandsBackStayInTheHandOnTheBoard() {
		var scene = new GameViewScene();
		List<Card> soulstones = scene.StartAtColourDoor(Gem.Soulstone, out Door door);
		Player player = scene.State.CurrentPlayer;
		player.skill = Skill.Duplication;
		// A Diamond paid first, then the seat's colour: only the colour comes back.
		Card diamond = Cards.deck.First(c => c.gems.SequenceEqual(new[] { Gem.Diamond }));
		scene.State.gemDraw.Remove(diamond);
		player.hand.Insert(0, diamond);
		scene.view.UpdateEntireUI();
		Assert.Equal(OrderLegality.Legal, scene.view.TryOrder(Order.BuildInDir(door.direction)));
		Assert.Equal(OrderLegality.Legal, scene.view.TryOrder(new Order(OrderType.ChooseCard, player.hand.Select(c => c.id))));
		Settle(scene.view);
		Assert.Equal(soulstones, player.hand);
		Assert.Equal(soulstones.Select(c => c.id).OrderBy(id => id), scene.view.playerList.viewpointPlayer.hand.Cards().Select(c => c.id).OrderBy(id => id));
	}

	[Fact]
	public void TheHandsCardsComeBackInPlaceAndWhole() {
		var scene = new GameViewScene();
		GameView gv = scene.view;
		scene.StartAtColourDoor(Gem.Soulstone, out Door door);
		Assert.Equal(OrderLegality.Legal, gv.TryOrder(Order.BuildInDir(door.direction)));
		Settle(gv);
		// A card clicked to pay for the door moves out of the row, and clicked again moves back.
		CardView card = gv.playerList.viewpointPlayer.hand.First();
		((RectTransform)card.transform.parent).sizeDelta = new Vector2(80, 120);
		foreach (float y in new[] { -60f, 0f }) {
			gv.SelectHandCard(card);
			StandInHost.RunUntil(() => false, 0.5f);
			Assert.Equal(y, card.transform.localPosition.y);
		}

		// A display switched off while its card turns over shows the card whole when it is back.
		DwarfStatus display = gv.playerList.viewpointPlayer;
		card.DisplayInstant(!display.hand.faceUp);
		card.FlipTo(display.hand.faceUp);
		StandInHost.Frame();
		display.gameObject.SetActive(false);
		StandInHost.RunUntil(() => false, 1f);
		display.gameObject.SetActive(true);
		display.SyncHand(scene.State);
		Assert.Equal(1f, card.viewableArea.localScale.x);

		// A display with no hand of its own shows the seat all the same.
		var bare = new GameObject("Bare").AddComponent<DwarfStatus>();
		bare.score = bare.gameObject.AddComponent<TMPro.TextMeshProUGUI>();
		bare.Set(0, scene.State);
		Assert.Equal(scene.State.players[0].score.ToString(), bare.score.text);
		Assert.Equal("", scene.errors.ToString());
	}

	[Fact]
	public void DraggingTheZoomedTurnedBoardStopsAtItsEdge() {
		var scene = new GameViewScene();
		StartRush(scene, 2);
		MapView map = scene.view.mapView;
		((RectTransform)map.transform.parent).sizeDelta = new Vector2(200, 200);
		map.ZoomByInstant(2f);
		map.RotateByInstant(90f);
		Vector2 corner = map.BoardToScreen(map.ClampBoardPointToCameraBounds(map.ScreenToBoard(new Vector2(1e6f, 1e6f))));
		map.PanByTouchDeltaInstant(new Vector2(1e6f, 1e6f));
		Vector2 focus = map.BoardToScreen(map.FocalPoint);
		Assert.Equal(Mathf.Abs(corner.x), Mathf.Abs(focus.x), 3);
		Assert.Equal(Mathf.Abs(corner.y), Mathf.Abs(focus.y), 3);
	}

	[Fact]
	public void AnOfflineGameIsSavedAndResumedFromTheMainMenu() {
		var scene = new GameViewScene();
		StartRush(scene, 2, 25);
		Play(scene, 3, 4);
		// The autosave, three seconds after the last order.
		for (int i = 0; i < 40; i++) StandInHost.Frame(0.1f);
		string saved = Snapshot(scene.State);

		var resumed = new GameViewScene(scene.dataDir);
		Assert.True(resumed.view.IsLocalSaveDataAvailable());
		resumed.mainMenu.ContinueOfflineGame();
		Assert.False(resumed.mainMenu.gameObject.activeSelf);
		Assert.Equal(saved, Snapshot(resumed.State));
		Assert.True(resumed.State.authoritative);
		// The game goes on from there.
		Play(resumed, 3, 6);
		AssertViewsMatch(resumed);
	}

	[Fact]
	public void ASaveWithAnIllegalOrderIsRefusedAndTheMenuStays() {
		var scene = new GameViewScene();
		var save = new GemRushSave { controlTypes = Humans(2).ToList(), orders = new List<Order> { Order.NewGame(GameMode.Rush, new[] { Gem.Electrum, Gem.Soulstone }), Order.DefaultAction } };
		using (var file = File.Create(Path.Combine(scene.dataDir, "localSave.dat"))) {
			new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(file, save);
		}
		var resumed = new GameViewScene(scene.dataDir);
		resumed.mainMenu.ContinueOfflineGame();
		Assert.Equal("Save data is corrupt", resumed.Message);
		Assert.True(resumed.mainMenu.gameObject.activeSelf);
		Assert.Null(resumed.State);
	}

	[Fact]
	public void TheReplayStepsThroughTheGameAndEndsWhereTheGameIs() {
		var scene = new GameViewScene();
		GameView gv = scene.view;
		StartRush(scene, 2, 25);
		Play(scene, 4, 3);
		GameState gs = scene.State;
		string live = Snapshot(gs);
		int turns = gs.turnNum + 1;

		gv.SetReplayMode(true);
		Assert.False(gv.replayOverlay.Hidden);
		Assert.False(gv.ClientHasControl);
		gv.ReplayJumpToStart();
		Assert.Equal(0, gs.turnNum);
		Assert.Single(gs.map);
		Assert.Equal("Turn 1/" + turns, gv.replayTurnDisplay.text);
		Assert.Equal("Move 1/", gv.replayMoveDisplay.text.Substring(0, 7));
		gv.ReplayNextTurn();
		Assert.Equal(1, gs.turnNum);
		gv.ReplayNextMove();
		gv.ReplayPrevMove();
		gv.ReplayPrevTurn();
		Assert.Equal(0, gs.turnNum);
		gv.ReplayNextTurn();
		gv.ReplayNextTurn();
		AssertViewsMatch(scene);
		// Unpaused, it plays on by itself and stops at the last order.
		gv.SetReplayPaused(false);
		Assert.True(StandInHost.RunUntil(() => gv.replayOverlay.Hidden, 300f));
		Assert.Equal(live, Snapshot(gs));
		Play(scene, 4, turns + 1);
		AssertViewsMatch(scene);
	}

	[Fact]
	public void TheTutorialIsPlayedFromTheMainMenuThroughTheBoard() {
		var scene = new GameViewScene();
		GameView gv = scene.view;
		Tutorial tutorial = scene.tutorial;
		var achObject = new GameObject("Achievements");
		achObject.SetActive(false);
		var achs = achObject.AddComponent<UnityAchievementLoader>();
		achs.achievementDefinitions = new TextAsset(GameViewScene.DataFile("Achievements.txt"));
		achObject.SetActive(true);
		gv.achievementRef = achs;
		scene.mainMenu.PlayTutorial();
		GameState gs = scene.State;
		while (!tutorial.TutorialIsOver()) {
			if (!gv.ClientHasControl) {
				gv.AllowViewpointChange();
				gv.AllowViewpointChange();
			}
			Order step = tutorial.requiredOrders[tutorial.currentStep];
			// Another order, legal in the game, is refused and changes nothing.
			Order other = step.type != OrderType.AdvanceTutorial ? new Order(OrderType.AdvanceTutorial)
				: new[] { Order.DefaultAction, Order.UseRoom, Order.BuildInDir(Direction.North) }.FirstOrDefault(o => gs.CanDoOrder(o) == OrderLegality.Legal);
			if (other != null) {
				string before = Snapshot(gs);
				int current = tutorial.currentStep;
				Assert.Equal(OrderLegality.WrongPhase, gv.TryOrder(other));
				Assert.Equal(step.type == OrderType.AdvanceTutorial ? "Click \"Continue\" to proceed" : "Follow the tutorial instructions", scene.Message);
				Assert.Equal(before, Snapshot(gs));
				Assert.Equal(current, tutorial.currentStep);
			}
			if (step.type == OrderType.AdvanceTutorial) {
				Assert.True(tutorial.continueButton.activeSelf);
				tutorial.Continue();
			} else {
				Assert.Equal(OrderLegality.Legal, gv.TryOrder(new Order(step.type, step.args.ToArray())));
			}
			StandInHost.Frame();
		}
		Assert.Equal(new[] { 2, 1 }, gs.players.Select(p => p.score));
		Assert.True(tutorial.window.Hidden);
		// No achievement counts the tutorial's points; once it is over, the game goes on and they count.
		Assert.Equal(0, achs.achMgr["points"].Progress);
		Play(scene, 5, gs.turnNum + 20);
		Assert.True(gs.players.Sum(p => p.score) > 3);
		Assert.Equal(gs.players.Sum(p => p.score) - 3, achs.achMgr["points"].Progress);
		// Tutorials are never saved.
		for (int i = 0; i < 40; i++) StandInHost.Frame(0.1f);
		Assert.False(File.Exists(Path.Combine(scene.dataDir, "localSave.dat")));
		AssertViewsMatch(scene);
	}
}
