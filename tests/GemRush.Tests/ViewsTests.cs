using System.Linq;
using System.Reflection;
using Calvabex;
using Calvabex.GemRush;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The game and menu views: the Spread row and the Scrying Pool, the password-reset form.
[Collection("Engine")]
public class ViewsTests {
	static Spread NewSpread(Transform parent = null) {
		var spread = new GameObject("Spread").AddComponent<Spread>();
		spread.transform.SetParent(parent);
		spread.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 100);
		var template = new GameObject("Frame");
		template.SetActive(false);
		template.GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80);
		var frame = template.AddComponent<SpreadFrame>();
		frame.dragType = SpreadFrame.DragType.DragToOrder;
		frame.moveDuration = 0.2f;
		spread.frameTemplate = template.GetComponent<RectTransform>();
		spread.maxOffset = new Vector2(100, 0);
		return spread;
	}

	static Spread NewSpread(params string[] labels) {
		StandInHost.Reset();
		var spread = NewSpread();
		spread.AddRange(labels.Select(label => {
			var text = new GameObject(label).AddComponent<TextMeshProUGUI>();
			text.text = label;
			return text.gameObject;
		}));
		StandInHost.Frame();
		return spread;
	}

	static string Labels(Spread spread) {
		return string.Concat(spread.Contents<TextMeshProUGUI>().Select(t => t.text));
	}

	// Drags the frame of the spread's first content by dx along the row.
	static SpreadFrame DragFirst(Spread spread, float dx) {
		var frame = spread[0].GetComponentInParent<SpreadFrame>();
		var drag = new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = frame.transform.position };
		frame.OnBeginDrag(drag);
		drag.position += new Vector2(dx, 0);
		frame.OnDrag(drag);
		frame.OnEndDrag(drag);
		return frame;
	}

	[Fact]
	public void DraggingATileAlongTheRowReordersTheSpread() {
		var spread = NewSpread("A", "B", "C");
		// Past B's slot, short of C's: A goes between them.
		var frame = DragFirst(spread, 120);
		Assert.Equal("BAC", Labels(spread));
		StandInHost.RunUntil(() => false, 0.5f);
		// Dropped, A glides to the slot after B's.
		float fromB = frame.transform.position.x - spread[0].transform.parent.position.x;
		Assert.Equal(100f, fromB, 3);

		// A box sized to the row follows its changes until the box is destroyed.
		var box = new GameObject("Box");
		box.SetActive(false);
		var size = box.AddComponent<SpreadSize>();
		size.spread = spread;
		size.resizeTime = 0.2f;
		box.SetActive(true);
		StandInHost.Frame();
		spread.Add(new GameObject("D"), true);
		Assert.True(LeanTween.isTweening(box));
		Object.Destroy(box);
		StandInHost.RunUntil(() => false, 0.5f);
		spread.Add(new GameObject("E"), true);
		Assert.False(LeanTween.isTweening(box));
	}

	// A two-player game past its setup, and the game view as the scene holds it (its Start not
	// run), showing the current player's seat as AllowViewpointChange would.
	static GameState NewGameView() {
		StandInHost.Reset();
		RoomTiles.LoadFromString(GameViewScene.DataFile("RoomTiles.csv"));
		var gs = new GameState { rand = new SysIRand(new System.Random(4)) };
		gs.DoOrder(Order.NewGame(GameMode.Rush, new[] { Gem.RawHope, Gem.Permafrost }));
		gs.authoritative = true;
		gs.AutoAdvance();
		var viewObject = new GameObject("GameView");
		viewObject.SetActive(false);
		var gv = viewObject.AddComponent<GameView>();
		gv.gameState = gs;
		gv.networkManager = viewObject.AddComponent<NetworkManager>();
		typeof(GameView).GetField("_currentViewpoint", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(gv, gs.currentPlayerNum);
		return gs;
	}

	static DoorView NewDoor(Transform room) {
		var door = new GameObject("Door").AddComponent<DoorView>();
		door.costGems = new GemView[0];
		door.transform.SetParent(room);
		return door;
	}

	[Fact]
	public void ADoorClickToEmptySpaceStartsBuildingThere() {
		var gs = NewGameView();
		Loc start = gs.CurrentPlayer.Loc;
		var startRoom = (Room)gs.map[start];
		var dir = EnumUtil.GetValues<Direction>().First(d => startRoom.GetDoor(d) != null && gs.map[(Loc)gs.map.GoFrom(start, d)] == null);
		var roomObject = new GameObject("Room");
		roomObject.SetActive(false);
		var room = roomObject.AddComponent<RoomView>();
		room.mapView = new GameObject("Map").AddComponent<MapView>();
		room.loc = start;
		room.doors = Enumerable.Range(0, 4).Select(i => NewDoor(roomObject.transform)).ToArray();
		roomObject.SetActive(true);
		room.GameRoom = startRoom;

		// The door views are in the tile's own directions, turned with the room.
		var door = room.doors[(int)Directions.RotateBy(dir, -startRoom.tileRotation)];
		door.OnPointerClick(new PointerEventData(null) { button = PointerEventData.InputButton.Left });
		Assert.Equal(TurnPhase.Build, gs.Phase);
		Assert.Equal(dir, gs.buildDirection);
	}

	[Fact]
	public void TheScryingPoolSendsTheDraggedOrderOfItsTiles() {
		var gs = NewGameView();
		gs.StartSubseq(RoomTiles.deck.First(t => t.name == "Scrying Pool").ability, false);
		gs.AutoAdvance();
		var found = gs.tilesFound.Select(t => t.id).ToList();
		Assert.Equal(5, found.Count);

		var panelObject = new GameObject("ScryingPool");
		panelObject.SetActive(false);
		var panel = panelObject.AddComponent<ScryingPoolPanel>();
		panel.confirmButton = new GameObject("Confirm").AddComponent<HideActive>();
		panel.spread = NewSpread(panelObject.transform);
		var roomObject = new GameObject("Room");
		roomObject.SetActive(false);
		panel.roomTemplate = roomObject.AddComponent<RoomView>();
		panel.roomTemplate.doors = new[] { NewDoor(roomObject.transform) };
		panelObject.SetActive(true);
		StandInHost.Frame();

		panel.UpdateFromGameView(GameView.one);
		StandInHost.Frame();
		Assert.True(panel.Open);
		Assert.Equal(found, panel.spread.Contents<RoomView>().Select(rv => rv.GameRoom.Tile.id));
		// The first tile dragged to the far end of the row.
		DragFirst(panel.spread, 1000);
		panel.ConfirmPermutation();
		found.Add(found[0]);
		found.RemoveAt(0);
		// The first of the chosen order is the next tile drawn, from the end of the stack.
		Assert.Null(gs.subseq);
		Assert.Equal(found, gs.tileStack.Skip(gs.tileStack.Count - 5).Reverse().Select(t => t.id));
	}

	[Fact]
	public void ThePasswordResetFormStopsAtAnEmptyOrMalformedAddress() {
		StandInHost.Reset();
		var form = new GameObject("Reset").AddComponent<ResetPassword>();
		// No network manager: the form must not get as far as sending anything.
		form.loginArea = new GameObject("Login").AddComponent<LoginArea>();
		form.errorMessage = new GameObject("Error").AddComponent<ErrorMessage>();
		form.errorMessage.text = new GameObject("Text").AddComponent<TextMeshProUGUI>();
		form.errorMessage.window = new GameObject("Window").AddComponent<HideActive>();
		var input = form.emailInput = new GameObject("Email").AddComponent<TMP_InputField>();
		input.placeholder = new GameObject("Placeholder").AddComponent<TextMeshProUGUI>();
		input.textComponent = new GameObject("Typed").AddComponent<TextMeshProUGUI>();

		// An empty field flashes its placeholder, a typed one its text.
		foreach (var (typed, flagged) in new[] { ("", input.placeholder), ("bob.example.com", input.textComponent) }) {
			input.text = typed;
			form.errorMessage.text.text = "";
			form.Execute();
			Assert.Equal("Enter Email", form.errorMessage.text.text);
			Assert.True(LeanTween.isTweening(flagged.gameObject));
		}
	}
}
