/*
 * Online play is driven here the way a player's scene drives it, with frames run by
 * StandInHost.RunUntil until each server reply has come back. Join builds one player's objects,
 * wires them as the game's scene does, and logs in to a new account. NewLobby then opens a lobby
 * through the main menu, and PlayTurn sends a seat's bot-planned orders until the turn number
 * moves on. Several players can live in one process, so Join keeps the static singletons pointing
 * at the first player's objects.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calvabex;
using Calvabex.GemRush;
using Calvabex.GemRush.AI;
using Calvabex.GemRushServer;
using Calvabex.GemRushServer.Transmission;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GemRush.Tests {
	/// <summary>
	/// Online games through NetworkManager with its Lobby, MainMenu and ChatBox (and GameViewScene's GameView
	/// once a game starts) on the engine stand-in, against the stand-in server on a loopback port.
	/// </summary>
	[Collection("Engine")]
	public class OnlineGameTests : ServerTestBase {
		/// <summary>
		/// The statics are cleared so that nothing set by an earlier test carries over; Join adds a
		/// pref manager only while PrefManager.one is still null.
		/// </summary>
		public OnlineGameTests() {
			NetworkManager.one = null;
			GameView.one = null;
			PrefManager.one = null;
		}

		/// <summary>
		/// One player's objects; destroying root removes that player's client, which
		/// MoveOutOfTurnIsRefused does to leave Bob's seat idle.
		/// </summary>
		sealed class Player {
			public NetworkManager nm;
			public MainMenu menu;
			public Lobby lobby;
			public ChatBox chat;
			public GameObject root;
		}

		/// <summary>
		/// The new object is named after the component type and parented without keeping its world
		/// position.
		/// </summary>
		static T Add<T>(Transform parent) where T : Component {
			var go = new GameObject(typeof(T).Name);
			go.transform.SetParent(parent, false);
			return go.AddComponent<T>();
		}

		/// <summary>
		/// The object is switched off, so a window built on it starts hidden.
		/// </summary>
		static HideActive Hider(Transform parent) {
			var h = Add<HideActive>(parent);
			h.gameObject.SetActive(false);
			return h;
		}

		/// <summary>
		/// One player's network side, logged in to a new account: the scene's NetworkManager, MainMenu and
		/// Lobby when a scene is given, else new ones beside an inactive GameView (a player who stays in the
		/// lobby); the Lobby and ChatBox filled as the game's scene fills them.
		/// </summary>
		static Player Join(string name, GameViewScene scene = null) {
			var p = new Player();
			// Read before any NetworkManager is added here, so it can be put back once this
			// player's manager has been created.
			var first = NetworkManager.one;
			if (scene != null) {
				p.nm = scene.view.networkManager;
				p.menu = scene.mainMenu;
				p.chat = p.nm.chatBox;
				p.root = p.nm.gameObject;
			} else {
				p.root = new GameObject(name);
				p.root.SetActive(false);
				// Only the first player in the process gets a pref manager, with empty pref lists
				// and just the speed pref; later players share it through PrefManager.one.
				if (PrefManager.one == null) {
					var prefs = p.root.AddComponent<GemRushPrefManager>();
					prefs.floatPrefs = new List<FloatPref>();
					prefs.intPrefs = new List<IntPref>();
					prefs.boolPrefs = new List<BoolPref>();
					prefs.speedPref = new GemRushPrefManager.SpeedPref { name = "Game.Speed" };
				}
				// The root stays inactive until every field below is filled, so no component
				// starts up with empty references.
				p.nm = p.root.AddComponent<NetworkManager>();
				p.chat = p.nm.chatBox = Add<ChatBox>(p.root.transform);
				p.menu = Add<MainMenu>(p.root.transform);
				p.menu.netMgr = p.nm;
				p.menu.lobby = Add<Lobby>(p.root.transform);
				var err = p.menu.errorMessage = Add<ErrorMessage>(p.root.transform);
				err.text = Add<TextMeshProUGUI>(err.transform);
				err.window = Hider(err.transform);
				// One process, several players: the statics keep pointing at the first player's.
				var view = GameView.one;
				var board = new GameObject("GameView");
				board.SetActive(false);
				p.nm.gameView = board.AddComponent<GameView>();
				if (view != null) GameView.one = view;
				if (first != null) NetworkManager.one = first;
			}
			p.menu.codeToJoin = Add<TMP_InputField>(p.menu.transform);
			// A single Lobby is shared by the network manager, the chat box and the menu; with a
			// scene it is the scene menu's own lobby.
			var lobby = p.lobby = p.nm.lobby = p.chat.lobby = p.menu.lobby;
			// The lobby is kept hidden until joining or creating a game shows it.
			lobby.gameObject.SetActive(false);
			Transform t = lobby.transform;
			lobby.netMgr = p.nm;
			lobby.mainMenu = p.menu;
			lobby.errorMessage = p.menu.errorMessage;
			lobby.title = lobby.onlineText = Add<TextMeshProUGUI>(t);
			// These display fields share one text object, since none of them is checked on its
			// own.
			lobby.turnTime = lobby.bankTime = lobby.lobbyCode = lobby.skillModeDisplay = lobby.targetScoreDisplay = Add<TextMeshProUGUI>(t);
			lobby.editableTitle = Add<TMP_InputField>(t);
			lobby.editableTargetScore = Add<TMP_InputField>(t);
			lobby.startGameButton = Add<Button>(t);
			lobby.publicToggle = Add<Toggle>(t);
			lobby.rushToggle = Add<Toggle>(t);
			lobby.crisisToggle = Add<Toggle>(t);
			lobby.skillModeDropdown = Add<TMP_Dropdown>(t);
			lobby.skillModeDropdown.options = new[] { "None", "Normal", "Same", "Custom" }.Select(s => new TMP_Dropdown.OptionData(s)).ToList();
			lobby.speedControl = new GameObject("Speed");
			lobby.onlineOnlyObjects = new GameObject[0];
			lobby.botSelect = Hider(t);
			lobby.colorSelect = Add<ColorSelect>(t);
			lobby.colorSelect.items = lobby.colorSelect.inverted = new List<Hideable>();
			// There are seven colour buttons and, below, seven slots; slot 0 is the owner's and
			// slot 1 belongs to the first player who joins.
			lobby.colorSelect.colorButtons = Enumerable.Range(0, 7).Select(i => Add<Button>(t)).ToArray();
			lobby.colorSelect.removeButton = Add<Button>(t);
			lobby.skillSelect = Add<SkillSelect>(t);
			lobby.skillSelect.items = lobby.skillSelect.inverted = new List<Hideable>();
			lobby.skillSelect.skillButtons = new Button[0];
			lobby.skillSelect.skillLabels = new TMP_Text[0];
			lobby.slots = Enumerable.Range(0, 7).Select(i => {
				var slot = Add<Slot>(t);
				slot.playerPic = Add<Image>(slot.transform);
				slot.label = Add<TextMeshProUGUI>(slot.transform);
				slot.button = Add<Button>(slot.transform);
				slot.skillButton = Add<Button>(slot.transform);
				return slot;
			}).ToArray();
			var chat = p.chat;
			chat.textField = Add<TextMeshProUGUI>(chat.transform);
			chat.contentRect = chat.textField.GetComponent<RectTransform>();
			chat.historyBox = chat.GetComponent<RectTransform>();
			chat.historyGroup = Add<HideGroup>(chat.transform);
			chat.historyGroup.items = chat.historyGroup.inverted = new List<Hideable>();
			chat.input = Add<TMP_InputField>(chat.transform);

			// Activating the root starts every component at once, after which the login can be
			// sent.
			p.root.SetActive(true);
			LoginResult login = null;
			p.nm.Login(LoginRequest.CreateWithPass(name, Auth.ClientHash("secret")), false, r => login = r);
			// The wait needs both the callback and LoggedIn, because the callback alone does not
			// show the manager's state has been set.
			Assert.True(StandInHost.RunUntil(() => login != null && p.nm.LoggedIn));
			return p;
		}

		/// <summary>
		/// The owner's new lobby, as the main menu's Create button makes it.
		/// </summary>
		static NetGame NewLobby(Player owner) {
			owner.menu.CreateOnlineGame();
			// netGame stays null until the server has answered the create request.
			Assert.True(StandInHost.RunUntil(() => owner.nm.netGame != null));
			return owner.nm.netGame;
		}

		/// <summary>
		/// Plays the scene's local seat through its current turn with a Neophyte bot's plans, order by
		/// order as clicks give them, waiting for the server's draws between plans.
		/// </summary>
		static void PlayTurn(GameViewScene scene) {
			// A fixed seed makes the bot's plans, and so each run, the same.
			var planner = BotFactory.CreateBot(BotFactory.NeophyteBotID, new SysIRand(new System.Random(7)));
			int turn = scene.State.turnNum;
			while (true) {
				// The loop goes on once the turn has passed to someone else, or once this seat has
				// control and is not waiting on a draw from the server.
				Assert.True(StandInHost.RunUntil(() => scene.State.turnNum != turn
					|| scene.view.ClientHasControl && (scene.State.subseq == null || scene.State.subseqPhase != SubseqPhase.Draw), 30));
				if (scene.State.turnNum != turn) return;
				planner.BeginThink(scene.State, 0, null);
				// A plan can stop at a draw the server must make; the loop then waits for that
				// draw and plans again.
				foreach (Order order in planner.PreferredMoves.ToList()) Assert.Equal(OrderLegality.Legal, scene.view.TryOrder(order));
			}
		}

		[Fact]
		public void LobbyWithBotStartsAndTheBotAnswersMoves() {
			// On a machine whose clock is not on UTC.
			Environment.SetEnvironmentVariable("TZ", "America/New_York");
			// The cached local zone is cleared so that the new TZ is read; the finally block does
			// the same to undo it.
			TimeZoneInfo.ClearCachedData();
			try {
				var scene = new GameViewScene();
				var turnShown = scene.view.gameClock.turnTime = new GameObject("Turn").AddComponent<TextMeshProUGUI>();
				var alice = Join("Alice", scene);
				NewLobby(alice);
				alice.lobby.AddBot(BotFactory.NeophyteBotID);
				Assert.True(StandInHost.RunUntil(() => alice.lobby.slots[1].Status == Slot.SlotStatus.BotNeophyte));
				alice.lobby.StartGame();
				Assert.True(StandInHost.RunUntil(() => scene.State != null && scene.view.ClientHasControl, 30));
				Assert.True(alice.nm.netGame.HasStarted());
				// The turn has just begun: its whole day is left, none of the bank is needed.
				Assert.InRange(alice.nm.netGame.BankNeeded(), -24 * 60 * 60, -24 * 60 * 60 + 60);
				StandInHost.Frame();
				// A full day of turn time is shown in hours with one decimal place.
				Assert.Equal("24.0h", turnShown.text);
				int turn = scene.State.turnNum;
				PlayTurn(scene);
				// The server plays the bot's turn; the client follows its log back to Alice's next turn.
				Assert.True(StandInHost.RunUntil(() => scene.State.turnNum == turn + 2 && scene.view.ClientHasControl, 60));
				Assert.Equal(alice.nm.OurUserID, alice.nm.netGame.activeUserID);
				Assert.Equal("", scene.errors.ToString());
			} finally {
				// The variable is set back to null even if an assert fails, so later tests see the
				// usual clock.
				Environment.SetEnvironmentVariable("TZ", null);
				TimeZoneInfo.ClearCachedData();
			}
		}

		[Fact]
		public void JoinByCodeInAnyCaseEntersAPrivateLobby() {
			// Players joined without a scene stay in the lobby, because their GameView is never
			// switched on.
			var alice = Join("Alice");
			var game = NewLobby(alice);
			Assert.Equal(NetGame.Status.New, game.status);
			var bob = Join("Bob");
			// The leading space and the lower-case code check that joining trims the input and
			// ignores case.
			bob.menu.codeToJoin.text = " " + game.lobbyCode.ToLowerInvariant();
			bob.menu.JoinByCode();
			Assert.True(StandInHost.RunUntil(() => bob.lobby.slots[1].Status == Slot.SlotStatus.Local));
			Assert.Equal(Slot.SlotStatus.Remote, bob.lobby.slots[0].Status);
			Assert.Equal("", bob.menu.codeToJoin.text);
			// The owner's lobby sees Bob come in by polling.
			Assert.True(StandInHost.RunUntil(() => alice.lobby.slots[1].Status == Slot.SlotStatus.Remote, 30));
			Assert.Equal("Bob", alice.lobby.slots[1].label.text);
		}

		[Fact]
		public void MoveOutOfTurnIsRefused() {
			var scene = new GameViewScene();
			var alice = Join("Alice", scene);
			var game = NewLobby(alice);
			var bob = Join("Bob");
			bob.nm.JoinByCode(game.lobbyCode);
			Assert.True(StandInHost.RunUntil(() => bob.nm.netGame != null));
			// Bob's client is destroyed once he has joined, so his turn is never played and stays
			// pending.
			UnityEngine.Object.Destroy(bob.root);
			Assert.True(StandInHost.RunUntil(() => alice.lobby.slots[1].Status == Slot.SlotStatus.Remote, 30));
			alice.lobby.StartGame();
			Assert.True(StandInHost.RunUntil(() => scene.State != null && alice.nm.netGame.HasStarted()));
			// Either seat may move first; if it is Alice, her turn is played so that the turn
			// passes to Bob.
			if (alice.nm.netGame.activeUserID == alice.nm.OurUserID) PlayTurn(scene);
			Assert.True(StandInHost.RunUntil(() => alice.nm.netGame.activeUserID == bob.nm.OurUserID, 30));
			string log = alice.nm.netGame.ordersJson;
			alice.nm.SubmitOrder(new Order(OrderType.DefaultAction));
			// The server's refusal reaches the scene's error log as a message.
			Assert.True(StandInHost.RunUntil(() => scene.errors.ToString().Contains("It is not your turn")));
			// The order log the client holds is unchanged, so the refused order was not applied.
			Assert.Equal(log, alice.nm.netGame.ordersJson);
			Assert.Equal(bob.nm.OurUserID, alice.nm.netGame.activeUserID);
		}

		[Fact]
		public void ChatReachesTheOtherPlayer() {
			var alice = Join("Alice");
			var game = NewLobby(alice);
			var bob = Join("Bob");
			bob.nm.JoinByCode(game.lobbyCode);
			Assert.True(StandInHost.RunUntil(() => bob.nm.netGame != null));
			// Waiting until Alice's game lists both players makes sure Bob is in the game before
			// the chat is sent.
			Assert.True(StandInHost.RunUntil(() => alice.nm.netGame.players.Count == 2, 30));
			alice.nm.SendChat("Hello <b>Bob</b>");
			Assert.True(StandInHost.RunUntil(() => bob.chat.textField.text.Contains("Hello"), 30));
			// The sender's name gets its own style, and each < in the message is wrapped in
			// noparse so that the text's tags show as written.
			Assert.Equal("<style=\"Name\">Alice: </style>Hello <noparse><</noparse>b>Bob<noparse><</noparse>/b>", bob.chat.textField.text);
		}
	}
}
