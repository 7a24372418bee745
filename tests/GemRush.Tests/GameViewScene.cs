/*
 * Builds the game board's scene under one inactive root, wiring every reference as the scene
 * would, then activates the root and runs a frame. Templates go under a Prefabs child that stays
 * inactive, so they never run themselves. The constructor also points GEMRUSH_DATA_DIR at dataDir
 * and sends the error output through ErrorLog, which keeps error lines in errors for later
 * assertions. A second scene built with the same dataDir reads the save the first one wrote.
 * StartAtColourDoor restarts a game on the view until it gets a door it can rig a hand to pay.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calvabex.GemRush;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// The game board's part of the scene, for tests of GameView's jobs: the GameObjects GameView's Start and
// Update reach, with the project's own components, built inactive and filled as the scene fills them, then
// woken and run for a frame. Fields the code tolerates as null are left null. The network manager stays
// inactive (its Awake would call the server); the save file goes to a temp data folder.
public sealed class GameViewScene {
	/// <summary>
	/// The GameView under test; the other fields expose the parts tests drive directly.
	/// </summary>
	public readonly GameView view;
	public readonly MainMenu mainMenu;
	public readonly Tutorial tutorial;
	public readonly ErrorMessage errorMessage;
	/// <summary>
	/// The folder GEMRUSH_DATA_DIR points at, where the save file is written.
	/// </summary>
	public readonly string dataDir;

	// What the scene's code logged as errors and exceptions (Update's and Start's are caught and logged).
	public readonly StringWriter errors = new StringWriter();

	/// <summary>
	/// Null until a game starts or a save is loaded.
	/// </summary>
	public GameState State { get { return view.gameState; } }
	public string Message { get { return errorMessage.text.text; } }

	/// <summary>
	/// Reads a data file copied next to the test binaries, in their Data folder.
	/// </summary>
	public static string DataFile(string name) {
		return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", name));
	}

	/// <summary>
	/// Captured when the type is first initialised, before any scene replaces Console.Error, so
	/// ErrorLog can still reach the real output.
	/// </summary>
	static readonly TextWriter stderr = Console.Error;
	// No beforefieldinit: stderr is read before the first scene redirects the error output.
	static GameViewScene() {}

	// Passes log lines on to the test output, keeping the errors and exceptions.
	sealed class ErrorLog : StringWriter {
		readonly StringWriter kept;
		public ErrorLog(StringWriter kept) { this.kept = kept; }
		/// <summary>
		/// Every line goes to the real error output; only lines starting "Error: " or "Exception: "
		/// are also kept.
		/// </summary>
		public override void WriteLine(string line) {
			stderr.WriteLine(line);
			if (line.StartsWith("Error: ") || line.StartsWith("Exception: ")) kept.WriteLine(line);
		}
	}

	/// <summary>
	/// SetParent with false keeps the local transform values. An object made active under an
	/// inactive parent still stays asleep until the parent wakes.
	/// </summary>
	static GameObject Make(string name, Transform parent, bool active = true) {
		var go = new GameObject(name);
		go.SetActive(active);
		go.transform.SetParent(parent, false);
		return go;
	}

	/// <summary>
	/// The name defaults to the component's type name.
	/// </summary>
	static T Add<T>(Transform parent, string name = null) where T : Component {
		return Make(name ?? typeof(T).Name, parent).AddComponent<T>();
	}

	static TextMeshProUGUI Text(Transform parent) { return Add<TextMeshProUGUI>(parent); }
	static HideActive Hider(Transform parent, string name = "Hideable") { return Add<HideActive>(parent, name); }

	// A spread of frames in a row, as the hands and panels hold them.
	static Spread NewSpread(GameObject go, Transform prefabs) {
		// Reuses a Spread already on the object instead of adding a second one.
		var spread = go.GetComponent<Spread>() ?? go.AddComponent<Spread>();
		// The frame template sits under the inactive prefabs, so only its copies become live.
		var frame = Make("Frame", prefabs);
		frame.AddComponent<SpreadFrame>().moveDuration = 0.2f;
		spread.frameTemplate = frame.GetComponent<RectTransform>();
		spread.maxOffset = new Vector2(100, 0);
		return spread;
	}

	static CardSpread Hand(Transform parent, Transform prefabs) {
		var hand = Add<CardSpread>(parent, "Hand");
		hand.spread = NewSpread(hand.gameObject, prefabs);
		return hand;
	}

	/// <summary>
	/// The viewpoint flag marks the display that shows the viewing seat.
	/// </summary>
	static DwarfStatus Dwarf(Transform parent, Transform prefabs, bool viewpoint = false) {
		var dwarf = Add<DwarfStatus>(parent, "DwarfStatus");
		dwarf.viewpointPlayerDisplay = viewpoint;
		dwarf.portrait = Add<Image>(dwarf.transform, "Portrait");
		dwarf.hand = Hand(dwarf.transform, prefabs);
		return dwarf;
	}

	/// <summary>
	/// Panels start inactive, that is, closed, until the game opens them.
	/// </summary>
	static T Panel<T>(Transform parent) where T : GamePanel {
		var panel = Add<T>(parent);
		panel.gameObject.SetActive(false);
		return panel;
	}

	static List<ResultPlayer> ResultPlayers(Transform parent) {
		// Seven result rows, the same count as the player list's seven dwarf displays.
		return Enumerable.Range(0, 7).Select(i => {
			var rp = Add<ResultPlayer>(parent);
			rp.portrait = Add<Image>(rp.transform);
			rp.score = Text(rp.transform);
			rp.playerName = Text(rp.transform);
			rp.banner = Hider(rp.transform);
			rp.portraitArea = Hider(rp.transform);
			return rp;
		}).ToList();
	}

	static GameObject[] Rows(Transform parent, int count) {
		return Enumerable.Range(0, count).Select(i => Make("Row", parent)).ToArray();
	}

	static MapView Map(Transform parent, Transform prefabs) {
		var viewport = Make("Viewport", parent);
		// The map starts inactive so that all its layers and prefabs are set before it wakes at
		// the end of this method.
		var map = Make("Map", viewport.transform, false).AddComponent<MapView>();
		map.scrollRect = viewport.AddComponent<ScrollRect>();
		map.roomLayer = Make("Rooms", map.transform).GetComponent<RectTransform>();
		map.pawnLayer = Make("Pawns", map.transform).GetComponent<RectTransform>();
		map.routeLayer = Make("Route", map.transform).GetComponent<RectTransform>();
		// Badge, control and info content all share the route layer.
		map.routeBadgeLayer = map.controlLayer = map.infoLayer = map.routeLayer;

		// A 100 by 100 room template with four doors whose cost shows no gem views.
		var room = Make("Room", prefabs);
		room.GetComponent<RectTransform>().sizeDelta = new Vector2(100, 100);
		map.roomPrefab = room.AddComponent<RoomView>();
		map.roomPrefab.doors = Enumerable.Range(0, 4).Select(i => {
			var door = Add<DoorView>(room.transform, "Door");
			door.costGems = new GemView[0];
			return door;
		}).ToArray();
		map.pawnPrefab = Make("Pawn", prefabs).AddComponent<PawnView>();
		map.pawnPrefab.gameObject.AddComponent<CanvasGroup>();
		map.pawnPrefab.mainImage = Add<Image>(map.pawnPrefab.transform);
		map.pawnPrefab.dotImage = Add<Image>(map.pawnPrefab.transform);
		map.organizerPrefab = Make("Organizer", prefabs).AddComponent<PawnOrganizer>();
		// Four pawn slots plus an overflow parent.
		map.organizerPrefab.slots = Enumerable.Range(0, 4).Select(i => Make("Slot", map.organizerPrefab.transform).transform).ToList();
		map.organizerPrefab.overflow = Make("Overflow", map.organizerPrefab.transform).transform;
		map.rotationPrefab = Make("Rotation", prefabs).AddComponent<RoomRotationControl>();
		map.elevatorButtonTemplate = Make("ElevatorSite", prefabs).AddComponent<Button>();
		// One dot template serves both as the routing template and as the line, and one badge
		// serves both as cart and portal.
		map.routingTemplate = map.routingLine = Make("Dot", prefabs).AddComponent<RoutingDot>();
		map.routingCart = map.routingPortal = Make("Badge", prefabs).GetComponent<RectTransform>();
		map.gameObject.SetActive(true);
		return map;
	}

	/// <summary>A one-seat Rush game to 1 point, started until its first room has a door costing only the seat's
	/// colour; the seat then holds just the cards that pay it, which are returned.</summary>
	public List<Card> StartAtColourDoor(Gem colour, out Door door) {
		door = null;
		// Each try starts a new game; the test fails after 50 tries without such a door.
		for (int tries = 0; door == null; ++tries) {
			Xunit.Assert.True(tries < 50);
			view.StartGame(Order.NewGame(GameMode.Rush, 1, new[] { colour }, (int)GameSetupFlags.SkillModeNone), new[] { PlayerControlType.LocalHuman });
			// Looks for a door on the tentative room whose whole cost is the seat's colour.
			door = Calvabex.EnumUtil.GetValues<Direction>().Select(State.TentativeRoom.GetDoor).FirstOrDefault(d => d != null && d.cost.All(g => g == colour));
		}
		Player player = State.CurrentPlayer;
		// As many single-colour cards as the door costs, taken in deck order.
		var payment = Cards.deck.Where(c => c.gems.SequenceEqual(new[] { colour })).Take(door.cost.Count).ToList();
		// The old hand goes back to the draw and the payment cards leave it, so each card sits in
		// one place only.
		State.gemDraw.AddRange(player.hand);
		State.gemDraw.RemoveAll(payment.Contains);
		player.hand.Clear();
		player.hand.AddRange(payment);
		return payment;
	}

	/// <summary>Builds the scene with its save file in dataDir (a new temp folder when null) and runs its
	/// first frame, so every Start has run.</summary>
	public GameViewScene(string dataDir = null) {
		StandInHost.Reset();
		// Without a given folder, a new temp folder is made for each scene.
		this.dataDir = dataDir ?? Directory.CreateTempSubdirectory("gemrush-gameview").FullName;
		Environment.SetEnvironmentVariable("GEMRUSH_DATA_DIR", this.dataDir);
		// From here on, error output goes through ErrorLog into errors.
		Console.SetError(new ErrorLog(errors));

		var root = new GameObject("Scene");
		// The root stays inactive until every reference is set, so no component wakes half-wired.
		root.SetActive(false);
		Transform r = root.transform;
		Transform prefabs = Make("Prefabs", r, false).transform;

		// The room loader reads the same CSV that the GameState tests load.
		Add<UnityRoomTileLoader>(r).roomDefinitions = new TextAsset(DataFile("RoomTiles.csv"));
		var prefs = Add<GemRushPrefManager>(r);
		// The preferences the scene's code reads, each declared with its default.
		prefs.speedPref = new GemRushPrefManager.SpeedPref { name = "Game.Speed", defaultValue = GameSpeed.Hr24 };
		prefs.floatPrefs = new List<FloatPref> { new FloatPref { name = "ReplayInterval", defaultValue = 0.5f } };
		prefs.boolPrefs = new List<BoolPref> { new BoolPref { name = "ReplayOnLoad" }, new BoolPref { name = "UI.Enlarge" } };
		var gems = Add<GemCatalog>(r);
		// One colour slot per gem value, 11 in all. The sprite arrays hold only null entries and
		// share one array where assigned together.
		gems.gemColors = new Color[11];
		gems.gemSprites = gems.cardExtraGems = gems.playerSprites = gems.dotSprites = new Sprite[14];
		var routes = Add<RoutingCatalog>(r);
		routes.uncoloredMarkers = routes.coloredMarkers = new Sprite[4];
		routes.dotsPerTile = new[] { 4f, 0f, 0f, 4f };
		var skills = Add<SkillCatalog>(r);
		skills.skillSprites = skills.bigSkillSprites = new Sprite[22];

		var gv = view = Make("GameView", r).AddComponent<GameView>();
		var card = Make("Card", prefabs).AddComponent<CardView>();
		card.viewableArea = Make("Viewable", card.transform).GetComponent<RectTransform>();
		card.back = Make("Back", card.transform).GetComponent<RectTransform>();
		card.front = Make("Front", card.transform).GetComponent<RectTransform>();
		card.singleGem = Add<Image>(card.front);
		card.doubleGem = new[] { Add<Image>(card.front), Add<Image>(card.front) };
		card.singleExtra = Add<Image>(card.front);
		card.doubleExtra = Add<Image>(card.front);

		var list = gv.playerList = Add<PlayerList>(r);
		list.rushCriteria = Make("Rush", list.transform);
		list.crisisCriteria = Make("Crisis", list.transform);
		list.rushText = Text(list.transform);
		list.crisisText = Text(list.transform);
		// One display for the viewpoint seat, one for the current seat and seven for the list.
		list.viewpointPlayer = Dwarf(list.transform, prefabs, true);
		list.currentPlayer = Dwarf(list.transform, prefabs);
		list.dwarfDisplays = Enumerable.Range(0, 7).Select(i => Dwarf(list.transform, prefabs)).ToList();
		list.roundEndBar = Add<RoundEndBar>(list.transform);
		list.expandControl = Hider(list.transform, "Expand");

		var cards = gv.cardAreaManager = Add<CardAreaManager>(r);
		cards.currentCardTemplate = card;
		// The card manager gets the very hands of those displays, so cards it moves show up in the
		// player list.
		cards.viewpointHand = list.viewpointPlayer.hand;
		cards.activeHand = list.currentPlayer.hand;
		cards.playerHands = list.dwarfDisplays.Select(d => (CardArea)d.hand).ToArray();
		cards.draw = Add<CardStack>(r, "Draw");
		cards.discard = Add<CardStack>(r, "Discard");
		cards.burn = Add<CardStack>(r, "Burn");

		gv.mapView = Map(r, prefabs);
		gv.errorMessage = errorMessage = Add<ErrorMessage>(r);
		errorMessage.text = Text(errorMessage.transform);
		errorMessage.window = Hider(errorMessage.transform);
		var context = gv.contextInstruction = Add<ContextInstruction>(r);
		context.text = Text(context.transform);
		context.cancelText = Text(context.transform);
		context.window = Hider(context.transform);
		context.confirmButton = Hider(context.transform);
		context.cancelButton = Hider(context.transform);
		gv.viewpointSwitchButton = Make("SwitchViewpoint", r);
		gv.actionButtonGroup = Make("Actions", r);
		gv.burnButton = Make("Burn", r);
		gv.burnArea = Make("BurnArea", r);
		gv.skillUseIndicator = Hider(r, "SkillUse");
		gv.gameClockHideable = Hider(r, "Clock");
		gv.gameClock = Add<Clock>(gv.gameClockHideable.transform);
		gv.replayOverlay = Hider(r, "Replay");
		gv.replayPausedDisplay = Hider(r, "ReplayPaused");
		gv.replayTurnDisplay = Text(r);
		gv.replayMoveDisplay = Text(r);
		gv.pauseMenu = Add<PauseMenu>(r);
		// The pause menu hides itself when it starts.
		gv.pauseMenu.hideOnStart = true;

		var construction = gv.constructionPanel = Panel<ConstructionPanel>(r);
		var gem = construction.gemTemplate = Make("Gem", prefabs).AddComponent<GemView>();
		gem.mainImage = Add<Image>(gem.transform);
		gem.secondImage = Add<Image>(gem.transform);
		gem.skillImage = Add<Image>(gem.transform);
		construction.costGemContainer = Make("Cost", construction.transform).transform;
		construction.spentGemContainer = Make("Spent", construction.transform).transform;
		construction.extraGemContainer = Make("Extra", construction.transform).transform;
		var revealed = gv.revealedCardsPanel = Panel<RevealedCardsPanel>(r);
		revealed.instruction = Text(revealed.transform);
		revealed.confirmButton = Hider(revealed.transform);
		// The revealed-cards panel's hand is also the card manager's reveal area.
		cards.reveal = revealed.revealedCards = Hand(revealed.transform, prefabs);
		var names = gv.nameGemsPanel = Panel<NameGemsPanel>(r);
		names.instruction = Text(names.transform);
		names.confirmButton = Hider(names.transform);
		var scrying = gv.scryingPoolPanel = Panel<ScryingPoolPanel>(r);
		scrying.instruction = Text(scrying.transform);
		scrying.confirmButton = Hider(scrying.transform);
		scrying.spread = NewSpread(Make("Tiles", scrying.transform), prefabs);
		// Scrying shows tiles with the map's room template.
		scrying.roomTemplate = gv.mapView.roomPrefab;
		gv.skillConfirmPanel = Panel<YesNoPanel>(r);
		gv.skillConfirmPanel.image = Add<Image>(gv.skillConfirmPanel.transform);
		gv.skillConfirmPanel.text = Text(gv.skillConfirmPanel.transform);
		gv.warpPanel = Panel<WarpPanel>(r);
		gv.switchViewpointPanel = Panel<SwitchViewpointPanel>(r);
		var rush = gv.winRushPanel = Panel<WinRushPanel>(r);
		rush.rows = Rows(rush.transform, 3);
		rush.players = ResultPlayers(rush.transform);
		rush.playersArea = rush.GetComponent<RectTransform>();
		var crisis = gv.winCrisisPanel = Panel<WinCrisisPanel>(r);
		crisis.rows = Rows(crisis.transform, 2);
		crisis.players = ResultPlayers(crisis.transform);
		// The crisis panel's players area and tier container are its own RectTransform.
		crisis.playersArea = crisis.tierContainer = crisis.GetComponent<RectTransform>();
		crisis.score = Text(crisis.transform);
		crisis.banner = Add<Image>(crisis.transform);
		gv.skillDetail = Add<SkillDetail>(r);
		gv.roomDetail = Add<RoomDetail>(r);
		gv.cardDetail = Add<CardDetail>(r);
		gv.gameplayBasics = Add<GameplayBasics>(r);
		gv.discardView = Add<DiscardView>(r);

		// The network object starts inactive, and the chat box and lobby are made under it, so
		// they stay asleep too.
		var network = Make("Network", r, false);
		gv.networkManager = network.AddComponent<NetworkManager>();
		gv.networkManager.chatBox = Make("Chat", network.transform).AddComponent<ChatBox>();

		tutorial = gv.mainTutorial = Add<Tutorial>(r);
		tutorial.steps = new TextAsset(DataFile("Tutorial.txt"));
		tutorial.window = Hider(tutorial.transform);
		tutorial.instruction = Text(tutorial.transform);
		tutorial.continueButton = Make("Continue", tutorial.transform);

		mainMenu = Add<MainMenu>(r);
		// The main menu uses the same network manager and error message as the view.
		mainMenu.netMgr = gv.networkManager;
		mainMenu.errorMessage = errorMessage;
		mainMenu.lobby = Make("Lobby", network.transform).AddComponent<Lobby>();

		// Activating the root wakes every component except those under Prefabs and Network, which
		// stay inactive on their own.
		root.SetActive(true);
		StandInHost.Frame();
	}
}
