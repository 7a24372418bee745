/*
 * Draws the board as a UI map: a RoomView for each board location, pawns grouped per location by
 * organizers, a dotted route for the current player's pending move, and a preview room with a
 * rotation control during construction. Board coordinates become map-local pixels by centring on
 * the midpoint of the botLeft/topRight bounding box and scaling by the room prefab's size, so any
 * change to that box must be followed by UpdateAllPositions, which re-places rooms, organizers,
 * buttons and pawns and rebuilds the route. Code that changes the bounds, rotation or zoom reads
 * FocalPoint first and writes it back afterwards, so the same board point stays centred. Update
 * handles camera input and the timed pan, rotation, snap and zoom animations every frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush
{
	public class MapView : MonoBehaviour
	{
		public PawnView pawnPrefab;
		public Sprite frameActiveSprite, frameWarpSprite, framePortalSprite;
		public RoomView roomPrefab;
		public RoomRotationControl rotationPrefab;
		public PawnOrganizer organizerPrefab;

		public Button elevatorButtonTemplate;

		public RoutingDot routingTemplate; // Disembodied dot, for walking on the map
		public RoutingDot routingLine; // Thin line, for travelling down a mine cart track
		public RectTransform routingCart; // Icon of a mine cart, for a mine cart player
		public RectTransform routingPortal; // Icon of a portal, for a portal player

		public RectTransform infoLayer, controlLayer, pawnLayer, routeBadgeLayer, routeLayer, roomLayer;

		/// <summary>
		/// Door opacity when retracted; UpdateAllDoors uses specialRetractedAlpha instead while the
		/// current tentative room is named "Dimensional Rift".
		/// </summary>
		public float normalRetractedAlpha = 0f;
		public float ghostAlpha = 0.5f;
		/// <summary>
		/// constructionScale shrinks the preview room that StartConstruction creates.
		/// </summary>
		public float pawnNormalScale = 1f, pawnActiveScale = 1.3f, constructionScale = 0.9f;
		/// <summary>
		/// Blend passed to the middle dots of a straight walk through an overpass room, from
		/// DrawRouteLine when dimCenter is set.
		/// </summary>
		public Color routeOccludedBlend = new Color(0.5f,0.5f,0.5f,0.5f);

		public float specialRetractedAlpha = 0.2f;
		public float padding = 200f; // extra space outside the map in all 4 directions

		// Defined by the UI
		public float panPadding = 10f; 
		public float scrollSpeed = 100f;
		public float rotateStep = 90f;
		public float rotateSpeed = 90f;
		public bool allowAutoRotate = true;
		public float autoRotateDelay = 1f;
		public float autoRotateSpeed = 90f;
		public float zoomStep = 1.2f;
		public float zoomMax = 2;
		public float zoomMin = .1f;
		public float zoomSpeed = 12f; // log speed
		public float panTime = 0.25f;
		/// <summary>
		/// Scale the zoom animation in Update eases toward; ZoomBy and ZoomByInstant keep it within
		/// zoomMin..zoomMax.
		/// </summary>
		private float zoomTarget = 1f;
		/// <summary>
		/// Seconds elapsed in the current animated pan. Panning is true only while this is below
		/// panTime, so MaxValue, or panTime after an instant pan, means no pan is running.
		/// </summary>
		private float panTimeSoFar = float.MaxValue;

		//Private variables
		private float desiredRotationDelta = 0f;
		/// <summary>
		/// Real time of the most recent rotation frame; the auto-snap in Update waits
		/// autoRotateDelay past this.
		/// </summary>
		private float lastRotationTime = 0f;
		private bool autoRotating = false;
		/// <summary>
		/// Latches held MapRotate and MapZoom input, so a held axis repeats a step only after the
		/// previous one has finished animating.
		/// </summary>
		private bool rotationInputActive = false;
		private bool keyZoomInputActive = false;
		/// <summary>
		/// Start and end board points of the animated pan, interpolated linearly by Update.
		/// </summary>
		private Vector2 panOrigin, panDestination;
		/// <summary>
		/// Compared with FocalPoint each frame to detect moves made outside this class, such as
		/// ScrollRect drags.
		/// </summary>
		private Vector2 lastFrameFocalPoint = new Vector2();
		/// <summary>
		/// Pixel size of one board unit; the default is replaced in Awake by the room prefab's rect
		/// size.
		/// </summary>
		private Vector2 roomSize = new Vector2(100f, 100f);

		public ScrollRect scrollRect;
		/// <summary>
		/// Indexed by player number: pawns[i] shows gs.players[i], which MovePawn and CreateRoute
		/// rely on.
		/// </summary>
		IList<PawnView> pawns;
		/// <summary>
		/// Translucent copy of the current player's pawn, left at the real location while the
		/// active pawn is drawn at the tentative move.
		/// </summary>
		PawnView ghostPawn;
		public IDictionary<Loc, RoomView> rooms;
		/// <summary>
		/// One organizer per board location, created lazily by GetOrganizer; pawns on the same
		/// location share it.
		/// </summary>
		IDictionary<Loc, PawnOrganizer> organizers;
		RoomRotationControl constructingRotation;
		public SoundEffect moveSound;

		/// <summary>
		/// Board location of the preview room, or null when nothing is being constructed.
		/// </summary>
		public Loc? ConstructingLoc {get; private set;}

		/// <summary>
		/// Elevator target buttons keyed by build site; their presence tells SyncConstruction an
		/// elevator choice is already on screen.
		/// </summary>
		IDictionary<Loc, Button> elevatorButtons;

		// Move routing
		List<RectTransform> route = new List<RectTransform>();
		/// <summary>
		/// Endpoints and player of the drawn route, used by CreateRoute to skip a rebuild when
		/// nothing changed.
		/// </summary>
		Loc routeStart, routeEnd;
		int routePlayerNum;
		/// <summary>
		/// Frame sprite for the current player's pawn, switched by CreateRoute for warp stone or
		/// portal moves and reset by ClearRoute.
		/// </summary>
		Sprite routeFrame;

		// Inner classes
		struct RouteStep
		{
			public Loc from;
			public RouteType type;
			/// <summary>
			/// -1 marks a step with no direction (the destination, warp, portal or mine cart
			/// steps); dir simply casts the code.
			/// </summary>
			public int directionCode;
			public RouteStep(Loc from, RouteType type, int directionCode) {
				this.from = from;
				this.type = type;
				this.directionCode = directionCode;
			}
			public RouteStep(Loc from, RouteType type, Direction dir) {
				this.from = from;
				this.type = type;
				this.directionCode = (int)dir;
			}
			public Direction dir { get { return (Direction)directionCode; } }
		}

		// Board geometry
		Loc botLeft, topRight; // Bounding box of loaded rooms
		/// <summary>
		/// The map's own RectTransform; its anchored position, rotation and scale are the camera.
		/// </summary>
		RectTransform mapRT;

		public MapView()
		{
			ConstructingLoc = null;
			pawns = new List<PawnView>();
			rooms = new Dictionary<Loc, RoomView>();
			organizers = new Dictionary<Loc, PawnOrganizer>();
			elevatorButtons = new Dictionary<Loc, Button>();
			route = new List<RectTransform>();
			routeFrame = frameActiveSprite;
			topRight = botLeft = Loc.Zero;
		}

		#region coordinate translation

		/// <summary>
		/// Getter undoes the map's scale, then its rotation, then negates the anchored position to
		/// get the map-local point under the parent's anchor, and converts that to board units. The
		/// setter applies the same steps in reverse order.
		/// </summary>
		public Vector2 FocalPoint
		{
			get {
				Vector2 v = mapRT.anchoredPosition;
				v = v.ComponentDivide(mapRT.localScale);
				v = v.Rotate(-mapRT.localEulerAngles.z);
				v *= -1f;
				return ScreenToBoard(v);
			}
			set {
				Vector2 v = BoardToScreen(value);
				v *= -1f;
				v = v.Rotate(mapRT.localEulerAngles.z);
				v = v.ComponentMultiply(mapRT.localScale);
				mapRT.anchoredPosition = v;
			}
		}

		/// <summary>
		/// Centres on the bounding box midpoint. Example: botLeft (-2,0), topRight (2,4), roomSize
		/// 100x100 gives midpoint (0,2), so board (1,3) maps to (100,100).
		/// </summary>
		public Vector2 BoardToScreen(Vector2 gameLoc)
		{
			return new Vector2((gameLoc.x - 0.5f * (topRight.x + botLeft.x)) * roomSize.x, 
			                   (gameLoc.y - 0.5f * (topRight.y + botLeft.y)) * roomSize.y);
		}

		public Vector2 BoardToScreen(Loc gameLoc)
		{
			return BoardToScreen(new Vector2(gameLoc.x, gameLoc.y));
		}

		/// <summary>
		/// Exact inverse of BoardToScreen for the current bounds and roomSize; with the example
		/// bounds, (100,100) maps back to (1,3).
		/// </summary>
		public Vector2 ScreenToBoard(Vector2 screenPoint)
        {
            return new Vector2(screenPoint.x / roomSize.x + 0.5f * (topRight.x + botLeft.x),
                               screenPoint.y / roomSize.y + 0.5f * (topRight.y + botLeft.y));
        }

        /// <summary>
        /// Keeps a map-local point where the viewport still covers the map. The parent's size
        /// divided by the zoom is the viewport in map units; the overhang is how much larger the
        /// map is, less panPadding, floored at zero. Example: map 1000 wide, viewport 800, zoom 1,
        /// panPadding 10 gives overhang 190 and an allowed x range of -95..95. When the viewport is
        /// wider than the map, the point is forced to 0.
        /// </summary>
        public Vector2 ClampScreenPointToCameraBounds(Vector2 screenPoint)
        {
            Vector2 pointRectSize = ((RectTransform)transform.parent).rect.size;
            pointRectSize = pointRectSize / mapRT.localScale.x;
            Vector2 overHang = (mapRT.rect.size - pointRectSize);
            // Add some padding using the pan Padding
            overHang.x = overHang.x - panPadding;
            overHang.y = overHang.y - panPadding;

            if (overHang.x < 0)
            {
                overHang.x = 0;
            }

            if (overHang.y  < 0)
            {
                overHang.y = 0;
            }

            // Halved because the overhang is split evenly on both sides of the centre.
            overHang *= 0.5f;
            
            screenPoint.x = Mathf.Clamp(screenPoint.x, -overHang.x, overHang.x);
            screenPoint.y = Mathf.Clamp(screenPoint.y, -overHang.y, overHang.y);

            return screenPoint;
        }

        /// <summary>
        /// Round trip through screen space, so the clamp happens in map-local pixels and the result
        /// is returned in board units.
        /// </summary>
        public Vector2 ClampBoardPointToCameraBounds(Vector2 gameLoc)
        {
            return ScreenToBoard(ClampScreenPointToCameraBounds(BoardToScreen(gameLoc)));
        }
		#endregion

		public GameView GameView { get { return GameView.one; } }

		Rewired.Player ViewpointInput { get { return GameView.ViewpointInput; } }

		/// <summary>
		/// True while an animated pan started by Pan is still in progress.
		/// </summary>
		bool Panning { get { return panTimeSoFar < panTime; } }

		#region Map geometry
		/// <summary>
		/// Starting zoomTarget from the current scale prevents a zoom animation on the first frame;
		/// roomSize must be set here before any BoardToScreen call.
		/// </summary>
		void Awake()
		{
			mapRT = GetComponent<RectTransform>();
			desiredRotationDelta = mapRT.localEulerAngles.z;
			zoomTarget = mapRT.localScale.x;
			roomSize = roomPrefab.GetComponent<RectTransform>().rect.size;
		}

		// Reposition my objects to match the current camera rotation and zoom.
		// Note: This does _not_ adjust the map view's focal point.
		public void UpdateAllPositions()
		{
			UpdateAllRoomPositions();
			UpdateAllPawnPositions();
			// Emptying the route first defeats the up-to-date check in CreateRoute, forcing the
			// route to be redrawn at the new positions.
			ClearRoute();
			CreateRoute(GameView.one.gameState);
		}

		/// <summary>
		/// Rooms, organizers and elevator buttons all sit at BoardToScreen of their key, which
		/// moves whenever the bounding box centre changes.
		/// </summary>
		public void UpdateAllRoomPositions()
		{
			foreach(var kvp in rooms) {
				kvp.Value.GetComponent<RectTransform>().anchoredPosition = BoardToScreen(kvp.Key);
			}
			foreach(var kvp in organizers) {
				kvp.Value.GetComponent<RectTransform>().anchoredPosition = BoardToScreen(kvp.Key);
			}
			foreach(var kvp in elevatorButtons) {
				kvp.Value.GetComponent<RectTransform>().anchoredPosition = BoardToScreen(kvp.Key);
			}
		}
		#endregion

		#region Pawns

		/// <summary>
		/// Reuses existing pawns for the first min(pawns, players) entries, then either destroys
		/// the surplus or creates and places new pawns, keeping pawn index equal to player index.
		/// </summary>
		public void EnsurePawnsMatchPlayers(GameView gv = null)
		{
			if(gv == null)
				gv = GameView.one;
			GameState gs = gv.gameState;
			int i;
			for(i = 0; i < Math.Min(pawns.Count, gs.players.Count); i++) {
				pawns[i].gameView = gv;
				pawns[i].player = gs.players[i];
			}
			if(i < pawns.Count) {
				// Removing from the end keeps the remaining indexes valid during the loop.
				for(int j = pawns.Count - 1; j >= i; j--) {
					Destroy(pawns[j].gameObject);
					pawns.RemoveAt(j);
				}
			} else {
				for(; i < gs.players.Count; i++) {
					Player p = gs.players[i];
					PawnView pv = Instantiate(pawnPrefab, pawnLayer);
					pv.gameView = gv;
					pv.player = p;
					pv.gameObject.SetActive(true);
					pawns.Add(pv);
					PlacePawn(pv, p.Loc);
				}
			}
		}

		/// <summary>
		/// The current player's pawn is drawn at the tentative move, enlarged and framed, with the
		/// ghost synced to the real location; every other pawn sits at its player's location at
		/// normal scale with no frame.
		/// </summary>
		public void UpdateAllPawnPositions(GameState gs = null)
		{
			if(gs == null) gs = GameView.one.gameState;
			RectTransform pawnRT;
			foreach(PawnView pv in pawns) {
				pawnRT = pv.GetComponent<RectTransform>();
				if(pv.playerNum == gs.currentPlayerNum) {
					SyncGhost(gs, pv);
					PlacePawn(pv, gs.tentativeMove);
					pawnRT.localScale = pawnActiveScale * Vector3.one;
					pv.SetSpecialFrame(routeFrame);
					// Front is called after placement, so the active pawn ends up in front of the
					// others.
					pv.Front();
				} else {
					PlacePawn(pv, gs.players[pv.playerNum].Loc);
					pawnRT.localScale = pawnNormalScale * Vector3.one;
					pv.SetSpecialFrame(null);
				}
			}
		}

		public void SetPawnsClickable(bool clickable) {
			foreach(PawnView pv in pawns) {
				var canvasGroup = pv.GetComponent<CanvasGroup>();
				// Pawns without a CanvasGroup are left unchanged.
				if(canvasGroup != null) canvasGroup.blocksRaycasts = clickable;
			}
		}

		public void Clear() {
			ClearConstruction(); // do this BEFORE clearing rooms
			DestroyRooms();
			DestroyPawns();
			ClearRoute();
			// With zero bounds the map shrinks to just the padding (2 * padding on each axis), and
			// focal point (0,0) is the board origin.
			topRight = botLeft = Loc.Zero;
			mapRT.sizeDelta = new Vector2((topRight.x - botLeft.x) * roomSize.x + 2*padding, (topRight.y - botLeft.y) * roomSize.y + 2*padding);
			FocalPoint = Vector2.zero;
		}
		#endregion

		#region Routing
		/// <summary>
		/// Walks the cameFrom chain backwards from end and yields steps in reverse travel order,
		/// from nearest the destination to nearest the start. Each link is a mine cart ride when
		/// both rooms are carts, a portal jump when the earlier room is a portal, and otherwise a
		/// walk found by tracing from the earlier room in each direction. A destination without a
		/// room or a cameFrom yields a single WarpStone step.
		/// </summary>
		IEnumerable<RouteStep> DeriveRoute(GameState gs, Loc start, Loc end) {
			if(start == end) yield break; // If we're going nowhere, why are we building a route?
			if(gs.map[end] == null || gs.map[end].cameFrom == null) { // If there's nowhere to come from, they must have come via a special ability
				yield return new RouteStep(start, RouteType.WarpStone, -1);
				yield break;
			}
			Loc prev;
			// The loop ends at the first room whose cameFrom is null; start is not consulted
			// beyond the early equality test.
			while(gs.map[end].cameFrom != null) {
				prev = gs.map[end].cameFrom.Value;
				if(gs.map[end].IsMineCart() && gs.map[prev].IsMineCart()) {
					yield return new RouteStep(prev, RouteType.MineCart, -1);
				} else if(gs.map[prev].IsPortal()) {
					yield return new RouteStep(prev, RouteType.Portal, -1);
				} else {
					bool found = false;
					// The walking direction is the one whose trace from prev ends exactly at end;
					// the intermediate rooms are yielded last-to-first, then prev with that
					// direction.
					foreach(Direction dir in EnumUtil.GetValues<Direction>()) {
						var trace = gs.map.TraceRoute(prev, dir).ToArray();
						if(trace.Length > 0 && trace[trace.Length - 1].loc == end) {
							found = true;
							for(int i = trace.Length - 2; i >= 0; i--) {
								yield return new RouteStep(trace[i].loc, RouteType.Walk, trace[i].facing);
							}
							yield return new RouteStep(prev, RouteType.Walk, dir);
							break;
						}
					}
					// The link is skipped with a warning, but the walk still continues from prev.
					if(!found) {
						Debug.LogWarning(string.Format("Couldn't find link from {0} to {1}", prev, end), gameObject);
					}
				}
				end = prev;
			}
		}

		/// <summary>
		/// Builds the route list as destination step first, then DeriveRoute's steps, so index 0 is
		/// the tentative move and the last index is the first step out of the start room. Each step
		/// draws either an arc (a turn inside a room) or a line from this room's exit point to its
		/// entry point, and the drawn pieces are then tweened in.
		/// </summary>
		public void CreateRoute(GameState gs)
		{
			if(gs == null) return;
			// The route is rebuilt only when the player, the start or the tentative destination
			// differs from what is drawn.
			if(route.Count > 0 &&
			   routePlayerNum == gs.currentPlayerNum &&
			   routeEnd == gs.tentativeMove &&
			   routeStart == gs.CurrentPlayer.Loc) {
				return; // Route is up to date
			}
			ClearRoute();
			routeEnd = gs.tentativeMove;
			routeStart = gs.CurrentPlayer.Loc;
			routePlayerNum = gs.currentPlayerNum;
			List<RouteStep> steps = new List<RouteStep>();
			// In the Enter phase only the destination step is added, so fewer than two steps exist
			// and nothing is drawn.
			if(gs.Phase != TurnPhase.Enter) {
				steps.Add(new RouteStep(gs.tentativeMove, RouteType.Walk, -1));
				steps.AddRange(DeriveRoute(gs, routeStart, routeEnd));
			}
			Gem color = gs.CurrentPlayer.colorGem;
			PawnView pv = null;
			// Guards the pawns lookup, since the pawn list may not yet match the player list.
			if(gs.currentPlayerNum >= 0 && gs.currentPlayerNum < pawns.Count) {
				pv = pawns[gs.currentPlayerNum];
			}
			// A route needs the destination step plus at least one derived step; start == end
			// gives just one step and no route or sound.
			if(steps.Count > 1) {
				if(moveSound != null) {
					moveSound.PlaySound();
				}
				for(int i = 0; i < steps.Count; i++) {
					// When the step before the destination is a warp, portal or cart, its segment
					// is drawn from the pawn at i == 1 instead, so the destination step is
					// skipped.
					if(i == 0 && steps[1].type != RouteType.Walk) continue;
					RouteStep thisStep = steps[i];
					switch(thisStep.type) {
					case RouteType.WarpStone:
						routeFrame = frameWarpSprite;
						break;
					case RouteType.Portal:
						routeFrame = framePortalSprite;
						break;
					}
					Vector2 currPos, nextPos;
					// A walk that leads into a non-walk step (closer to the destination in this
					// list) gets an extra line from the edge of its room, in its direction, to the
					// centre of the room the non-walk step departs from.
					if(i > 0 && steps[i].type == RouteType.Walk && steps[i - 1].type != RouteType.Walk) { 
						// Previous step was a phasing step but this one is not
						currPos = new Vector2(steps[i].from.x, steps[i].from.y) + 0.5f * steps[i].dir.ToVector();
						nextPos = new Vector2(steps[i - 1].from.x, steps[i - 1].from.y);
						DrawRouteLine(currPos, nextPos, RouteType.Walk, color);
					}
					if(i > 0 && i < steps.Count - 1) { // Not the first or last step
						if(steps[i].type == RouteType.Walk && steps[i + 1].type == RouteType.Walk) {
							// A difference in the parity of the two direction codes is treated as
							// a turn; the arc replaces the straight line for this room.
							if((steps[i].directionCode % 2) != (steps[i + 1].directionCode % 2)) {
								// We're changing direction
								DrawRouteArc( // Connect the enter and exit halves of our route by an arc
								             new Vector2(steps[i].from.x, steps[i].from.y), // our room's center
								             Directions.Reverse(steps[i + 1].dir), // The direction we're going to enter from
								             steps[i].dir, // the direction we're going to leave from
								             steps[i].type, color);
								continue; // Don't also draw the old-fashioned way
							}
						}
					}
					// If we made it to the end of this iteration, we gotta draw a line
					// from the center of this room to the edge (or the neighbor's center)
					Vector2 dest, source;
					// Counts how many ends of this segment sit on a room edge; two means the line
					// crosses the room from edge to edge.
					int irregular = 0;
					// The last step leaves the start room, so its end point is the ghost pawn,
					// which stays at the player's real location.
					if(i == steps.Count - 1) { // If it's our last step, we have a special path
						if(ghostPawn != null) {
							dest = ScreenToBoard(ghostPawn.MapCoordinates());
						} else {
							Debug.LogWarning("Couldn't find start pawn when drawing route");
							dest = new Vector2(steps[i].from.x, steps[i].from.y); // Just don't draw a path
						}
					}
					else {
						// Straight walk through this room: steps[i+1].dir points into this room,
						// so subtracting half of it gives the entry edge. Example: room (3,2)
						// entered with dir (1,0) gives dest (2.5,2).
						if(steps[i].type == RouteType.Walk && steps[i + 1].type == RouteType.Walk) { // If we're changing directions
							dest = new Vector2(steps[i].from.x, steps[i].from.y) - 0.5f * steps[i+1].dir.ToVector(); // Leave from the center of the room in the new direction
							++irregular;
						} else {
							dest = new Vector2(steps[i].from.x, steps[i].from.y); // End at the center of the room
						}
					}
					// The segment nearest the destination starts at the active pawn, which is
					// drawn at the tentative move.
					if(i == 0 || (i == 1 && steps[i].type != RouteType.Walk)) { // If it's our first step, we have a special path
						if(pv != null) {
							source = ScreenToBoard(pv.MapCoordinates());
						} else {
							Loc currentLoc = gs.CurrentPlayer.Loc;
							source = new Vector2(currentLoc.x, currentLoc.y); // just don't draw it
						}
					} else { // If it's not our first step, start from the edge of the room perpendicular to our direction of travel
						if(steps[i].type == RouteType.Walk) { // If we'll be walking across, leave through the edge of this room
							source = new Vector2(steps[i].from.x, steps[i].from.y) + 0.5f * steps[i].dir.ToVector();
							++irregular;
						} else { // Otherwise stop at the center of the departure room
							source = new Vector2(steps[i - 1].from.x, steps[i - 1].from.y); // just don't draw it
						}
					}
					bool dimCenter = false;
					// A straight edge-to-edge walk through an overpass tile whose rotation has the
					// same parity as the walking direction has its middle dots dimmed.
					if(irregular >= 2 && steps[i].type == RouteType.Walk) { // If so; we're routing through a room containing a rift (or other passable obstacle)
						IRoom midRoom = gs.map[steps[i].from];
						if(midRoom.Tile.tunnel == Tunnel.Overpass) {
							if((midRoom.tileRotation) % 2 == (steps[i].directionCode % 2)) {
								// It's a rift and we're walking straight through it
								dimCenter = true;
							}
						}
					}
					DrawRouteLine(dest, source, steps[i].type, color, dimCenter);
				}
				// Pieces are added destination-first, so the last one gets the smallest delay and
				// the route grows from the start outward. Example: 10 pieces give delays from 0.03
				// s for index 9 up to 0.3 s for index 0.
				for(int i = route.Count - 1; i >= 0; i--) {
					route[i].localScale = Vector3.zero;
					LeanTween.scale(route[i], Vector3.one, 0.15f).setDelay(0.3f * (route.Count - i) / route.Count);
				}
			}
			if(pv != null) { // We have to do this AFTER the steps are iterated, so pv isn't reset
				pv.SetSpecialFrame(routeFrame); // Typically frameActiveSprite unless they have a weird special
			}
		}

		/// <summary>
		/// Draws a quarter circle of dots centred on the room corner between the entry and exit
		/// edges. Relative to that corner, the arc runs from the exit edge midpoint (-enterDelta)
		/// to the entry edge midpoint (-exitDelta).
		/// </summary>
		void DrawRouteArc(Vector2 roomCenter, Direction enteredFrom, Direction exitTo, RouteType routeType, Gem color, float radius = 0.5f)
		{
			Vector2 exitDelta = radius * exitTo.ToVector();
			Vector2 enterDelta = radius * enteredFrom.ToVector();
			Vector2 center = roomCenter + enterDelta + exitDelta;
			Vector2 arcStart = -enterDelta;
			float routeAngle = Vector2.SignedAngle(arcStart, -exitDelta);
			// Arc length in board units; for radius 0.5 and 90 degrees it is about 0.785, so 5
			// dots per tile rounds to 4 dots spaced 22.5 degrees apart.
			float circuit = 2 * Mathf.PI * radius * Mathf.Abs(routeAngle) / 360f;
			float dotsPerTile = RoutingCatalog.DotsPerTile(routeType);
			int dots = Mathf.RoundToInt(dotsPerTile * circuit);
			float dAngle = routeAngle / dots;
			for(int i = 0; i < dots; i++) {
				// Offsetting by half a step keeps dots off the arc ends, where neighbouring lines
				// meet.
				Vector2 pos = arcStart.Rotate((i + 0.5f) * dAngle);
				// Angle of the radius from straight up, turned by 90 degrees against the sweep
				// direction, so each dot is oriented along the tangent.
				float rotation = Vector2.SignedAngle(new Vector2(0,1), pos) - 90f * Mathf.Sign(routeAngle);
				pos = center + pos;
				DrawRouteDot(pos, routeType, color, rotation);
			}
		}

		/// <summary>
		/// Draws from end toward begin either as one stretched solid line (fewer than one dot per
		/// tile) or as evenly spaced dots, and adds a cart or portal badge at begin. Every piece is
		/// added to route so ClearRoute can destroy it.
		/// </summary>
		void DrawRouteLine(Vector2 begin, Vector2 end, RouteType routeType, Gem color, bool dimCenter = false)
		{
			Vector2 delta = begin - end;
			Vector2 dir = delta.normalized;
			// Rotation is measured from straight down to the begin-minus-end direction, so dots
			// and badges face along the segment.
			float rotation = Vector2.SignedAngle(new Vector2(0, -1), dir);
			float dist = delta.magnitude;
			float dotsPerTile = RoutingCatalog.DotsPerTile(routeType);
			if(dotsPerTile < 1) { // We don't have a dotted line like normally; we've got a nice solid one today
				RoutingDot rd = Instantiate(routingLine, routeLayer);
				RectTransform rt = rd.GetComponent<RectTransform>();
				// Stretched to the segment length in pixels: dist board units times the room
				// height.
				rt.sizeDelta = new Vector2(rt.sizeDelta.x, roomSize.y * dist);
				rt.anchoredPosition = BoardToScreen(begin);
				rt.localEulerAngles = new Vector3(0, 0, rotation);
				rd.Display(routeType, color);
				rd.gameObject.SetActive(true);
				route.Add(rt);
			} else {
				// A length that rounds to zero dots draws nothing, since the loop does not run.
				int dots = Mathf.RoundToInt(dotsPerTile * dist);
				float dDist = dist / dots;
				for(int i = 0; i < dots; i++) {
					// Dot i sits at (i + 0.5) spacings from end; 1.0 board unit with 4 dots gives
					// offsets 0.125, 0.375, 0.625 and 0.875.
					Vector2 pos = end + (i + 0.5f) * dDist * dir;
					RoutingDot rd = DrawRouteDot(pos, routeType, color, rotation);
					if(dimCenter) {
						// Only dots strictly between 20% and 80% of the way are dimmed; with 6
						// dots the fractions are 0, 0.2, 0.4, 0.6, 0.8 and 1, so only indexes 2
						// and 3 are dimmed.
						float frac = (float)i / (dots - 1);
						if(frac > 0.2f && frac < 0.8f) {
							rd.Display(routeType, color, routeOccludedBlend);
						}
					}
				}
			}
			// Badges go on their own layer at the segment's begin point; walk and warp segments
			// get none.
			switch(routeType) {
			case RouteType.MineCart:
				route.Add(InstantiateTemplate(routingCart, routeBadgeLayer, begin, rotation));
				break;
			case RouteType.Portal:
				route.Add(InstantiateTemplate(routingPortal, routeBadgeLayer, begin, rotation));
				break;
			}
		}

		RoutingDot DrawRouteDot(Vector2 pos, RouteType routeType, Gem color, float rotation) {
			RoutingDot rd = Instantiate(routingTemplate, routeLayer);
			RectTransform rt = rd.GetComponent<RectTransform>();
			rt.anchoredPosition = BoardToScreen(pos);
			rt.localEulerAngles = new Vector3(0, 0, rotation);
			rd.Display(routeType, color);
			rd.gameObject.SetActive(true);
			route.Add(rt);
			return rd;
		}

		/// <summary>
		/// Unlike DrawRouteDot, this does not add the result to route; callers do that themselves.
		/// </summary>
		RectTransform InstantiateTemplate(RectTransform template, Transform layer, Vector2 boardPosition, float rotation = 0f)
		{
			RectTransform rt = Instantiate(template, layer);
			rt.anchoredPosition = BoardToScreen(boardPosition);
			rt.localEulerAngles = new Vector3(0, 0, rotation);
			rt.gameObject.SetActive(true);
			return rt;
		}

		/// <summary>
		/// Resetting routeFrame here means any special frame lasts only until the next rebuild.
		/// </summary>
		public void ClearRoute()
		{
			foreach(RectTransform rt in route) {
				Destroy(rt.gameObject);
			}
			route.Clear();
			routeFrame = frameActiveSprite;
		}

		#endregion

		#region pawns
		/// <summary>
		/// The current player's pawn is placed at the tentative move, not at newLoc, matching
		/// UpdateAllPawnPositions; player numbers without a pawn are ignored.
		/// </summary>
		public void MovePawn(int playerNum, Loc newLoc, GameState gs = null)
		{
			if(gs == null) gs = GameView.one.gameState;
			if(playerNum >= 0 && playerNum < pawns.Count) {
				PawnView pv = pawns[playerNum];
				if(pv.playerNum == gs.currentPlayerNum) {
					SyncGhost(gs, pv);
					PlacePawn(pv, gs.tentativeMove);
				} else {
					PlacePawn(pv, newLoc);
				}
			}
		}

		/// <summary>
		/// Organizers are destroyed as well, since they only group pawns; GetOrganizer recreates
		/// them on demand.
		/// </summary>
		public void DestroyPawns() {
			foreach(PawnView pv in pawns) {
				Destroy(pv.gameObject);
			}
			pawns.Clear();
			foreach(PawnOrganizer po in organizers.Values) {
				Destroy(po.gameObject);
			}
			organizers.Clear();
		}

		/// <summary>
		/// A ghost exists only while the tentative move differs from the player's real location. It
		/// is created by cloning the active pawn, placed at the real location, faded and unframed.
		/// When it is no longer needed, the active pawn takes over the ghost's parent and organizer
		/// slot before the ghost is destroyed, so it returns to the spot the ghost held.
		/// </summary>
		void SyncGhost(GameState gs, PawnView activePawn) {
			bool makeGhost = gs.tentativeMove != gs.CurrentPlayer.Loc;
			if(ghostPawn == null) {
				if(makeGhost) {
					// Cloning under the same parent keeps the ghost in the pawn layer.
					ghostPawn = Instantiate(activePawn, activePawn.transform.parent);
					PlacePawn(ghostPawn, gs.CurrentPlayer.Loc);
					ghostPawn.GetComponent<CanvasGroup>().alpha = ghostAlpha;
					ghostPawn.GetComponent<RectTransform>().localScale = pawnNormalScale * Vector3.one;
					ghostPawn.SetSpecialFrame(null);
				}
			} else {
				if(makeGhost) {
					ghostPawn.player = gs.CurrentPlayer;
					PlacePawn(ghostPawn, gs.CurrentPlayer.Loc);
				} else { // No longer need a ghost
					// The parent and slot are taken over before Destroy, while the ghost's values
					// can still be read.
					activePawn.transform.SetParent(ghostPawn.transform.parent, false);
					activePawn.currentOrganizer = ghostPawn.currentOrganizer;
					activePawn.organizerSlot = ghostPawn.organizerSlot;
					Destroy(ghostPawn.gameObject);
					ghostPawn = null;
				}
			}
		}

		Vector2 PawnDrawPos(Gem colorGem, Loc loc) {
			Vector2 v = new Vector2(loc.x, loc.y);
			v += (0.20f * Vector2.one).Rotate(360 * (int)colorGem / 7);
			return BoardToScreen(v);
		}

		/// <summary>
		/// Creates an organizer on first use, or when the stored one has been destroyed, and on
		/// every call copies the rotation of the room at that location so pawns match the tile's
		/// orientation.
		/// </summary>
		PawnOrganizer GetOrganizer(Loc loc) {
			PawnOrganizer po = null;
			if(!organizers.TryGetValue(loc, out po) || po == null) {
				po = Instantiate(organizerPrefab, pawnLayer);
				po.GetComponent<RectTransform>().anchoredPosition = BoardToScreen(loc);
				po.gameObject.SetActive(true);
				organizers[loc] = po;
			}
			RoomView rv = null;
			// Locations without a room keep whatever rotation the organizer already has.
			if(rooms.TryGetValue(loc, out rv) && rv != null) {
				po.GetComponent<RectTransform>().localEulerAngles = rv.GetComponent<RectTransform>().localEulerAngles;
			}
			return po;
		}

		void PlacePawn(PawnView pawn, Loc loc) {
			pawn.AddToOrganizer(GetOrganizer(loc));
		}
		#endregion

		#region room creation

		public RoomView ConstructingRoom {get; private set;}

		/// <summary>
		/// Shows a shrunken, non-interactive preview of the room at loc with a rotation control
		/// above it. Confirming the control calls FinishConstruction, which sends the chosen
		/// rotation as an order.
		/// </summary>
		public void StartConstruction(Loc loc, IRoom room) {
			if(ConstructingRoom != null || constructingRotation != null) ClearConstruction();
			// Space is reserved before BoardToScreen because growing the bounds moves the map
			// centre.
			ReserveSpaceFor(loc);
			ConstructingLoc = loc;
			var canvasPos = BoardToScreen(loc);
			ConstructingRoom = Instantiate(roomPrefab, roomLayer);
			ConstructingRoom.GetComponent<RectTransform>().anchoredPosition = canvasPos;
			ConstructingRoom.gameObject.SetActive(true);
			ConstructingRoom.GameRoom = room;
			ConstructingRoom.mapView = this;
			ConstructingRoom.transform.localScale = new Vector3(constructionScale, constructionScale, constructionScale);
			var canvasGroup = ConstructingRoom.GetComponent<CanvasGroup>();
			if(canvasGroup != null) canvasGroup.interactable = false;
			constructingRotation = Instantiate(rotationPrefab, controlLayer);
			constructingRotation.GetComponent<RectTransform>().anchoredPosition = canvasPos;
			constructingRotation.gameObject.SetActive(true);
			constructingRotation.rotatingObject = ConstructingRoom.transform;
			// The control rotates the preview's transform directly; only its rotationDir value is
			// read back when the order is sent.
			constructingRotation.onDone += FinishConstruction;
		}

		/// <summary>
		/// Does nothing when no rotation control exists, so a second confirmation after
		/// ClearConstruction is ignored.
		/// </summary>
		public void FinishConstruction() {
			if(constructingRotation != null) {
				GameView.TryOrder(new Order(OrderType.ChooseRotation, new int[]{ constructingRotation.rotationDir }));
				// We don't place it here - we wait for the corresponding DUG_ROOM event
			}
		}

		// Undo of FinishConstruction, used when the order fails
		void ClearConstruction() {
			// Elevator buttons are removed too, so this also ends any elevator choice.
			ConstructingLoc = null;
			if(ConstructingRoom != null) {
				Destroy(ConstructingRoom.gameObject);
				ConstructingRoom = null;
			}
			if(constructingRotation != null) {
				Destroy(constructingRotation.gameObject);
				constructingRotation = null;
			}
			ClearElevatorButtons();
		}

		/// <summary>
		/// Starts a normal construction preview at loc, then adds a button at every build site the
		/// map reports; clicking one asks GameView to move the elevator there.
		/// </summary>
		public void StartElevator(Loc loc, IRoom room, Map map) {
			StartConstruction(loc, room);
			ClearElevatorButtons();
			foreach(Loc buildSite in map.AllBuildSites()) {
				Button button = Instantiate(elevatorButtonTemplate, controlLayer);
				button.GetComponent<RectTransform>().anchoredPosition = BoardToScreen(buildSite);
				// The button at the current location is created hidden; MoveElevatorTo shows and
				// hides buttons as the preview moves.
				button.gameObject.SetActive(buildSite != loc);
				// Each listener captures its own copy of the site.
				Loc tempLoc = buildSite;
				button.onClick.AddListener(delegate {
					GameView.one.MoveElevator(tempLoc);
				});
				elevatorButtons[buildSite] = button;
			}
		}

		/// <summary>
		/// Requires an active preview and rotation control, as left by StartElevator. It re-shows
		/// the button at the old location, moves the preview and control, and hides the button at
		/// the new location.
		/// </summary>
		public void MoveElevatorTo(Loc loc)
		{
			Button button;
			if(ConstructingLoc != null && elevatorButtons.TryGetValue(ConstructingLoc.Value, out button)) {
				button.gameObject.SetActive(true);
			}
			ConstructingLoc = loc;
			ReserveSpaceFor(loc);
			Vector2 pix = BoardToScreen(loc);
			ConstructingRoom.GetComponent<RectTransform>().anchoredPosition = pix;
			constructingRotation.GetComponent<RectTransform>().anchoredPosition = pix;
			if(elevatorButtons.TryGetValue(ConstructingLoc.Value, out button)) {
				button.gameObject.SetActive(false);
			}
		}

		void ClearElevatorButtons() {
			foreach(Button button in elevatorButtons.Values) {
				Destroy(button.gameObject);
			}
			elevatorButtons.Clear();
		}

		public void AddRoom(Loc loc, IRoom room)
		{
			AddRoom(loc, room, true);
		}

		/// <summary>
		/// Adds or replaces the room, then re-places everything in case the bounds grew, plays the
		/// build animation only for a room actually created, and refreshes every door.
		/// </summary>
		public void AddRoom(Loc loc, IRoom room, bool replaceExisting)
		{
			RoomView rv = AddRoomWithoutUpdates(loc, room, replaceExisting);
			UpdateAllPositions();
			if(rv != null) rv.PlayBuildAnimation();
			UpdateAllDoors(GameView.one.gameState);
		}

		// Add a room immediately; no animation.
		// Does update the map extents, but not like, anything else like retracting doors.
		RoomView AddRoomWithoutUpdates(Loc loc, IRoom room, bool replaceExisting)
		{
			// Any construction preview is removed even when the call ends up adding nothing.
			ClearConstruction();
			if(rooms.ContainsKey(loc)) {
				if(replaceExisting) {
					Destroy(rooms[loc].gameObject);
					rooms.Remove(loc);
				} else {
					return null;
				}
			}
			// With replaceExisting set, a null room removes the existing view and adds nothing.
			if(room == null) {
				return null;
			}
			// Only grows the bounds; callers must call UpdateAllPositions themselves.
			ReserveSpaceWithoutUpdates(loc);
			RoomView rv = Instantiate(roomPrefab, roomLayer);
			rv.name = room.Name;
			rv.GetComponent<RectTransform>().anchoredPosition = BoardToScreen(loc);
			rv.gameObject.SetActive(true);
			rv.GameRoom = room;
			rv.loc = loc;
			rv.mapView = this;
			rooms[loc] = rv;
			return rv;
		}

		/// <summary>
		/// Re-places everything only when the bounds actually grew.
		/// </summary>
		void ReserveSpaceFor(Loc loc) {
			if(ReserveSpaceWithoutUpdates(loc)) {
				UpdateAllPositions();
			}
		}

		/// <summary>
		/// Grows the inclusive bounding box to contain loc and keeps the focal point on the same
		/// board spot; returns true if the box changed. Example: bounds (0,0)-(2,2), loc (3,1),
		/// roomSize 100 and padding 200 give topRight (3,2) and a width of 3*100 + 400 = 700.
		/// </summary>
		bool ReserveSpaceWithoutUpdates(Loc loc)
		{
			if(loc.x < botLeft.x || loc.x > topRight.x || loc.y < botLeft.y || loc.y > topRight.y) {
				Vector2 v = FocalPoint;
				botLeft.x = Math.Min(loc.x, botLeft.x);
				botLeft.y = Math.Min(loc.y, botLeft.y);
				topRight.x = Math.Max(loc.x, topRight.x);
				topRight.y = Math.Max(loc.y, topRight.y);
				mapRT.sizeDelta = new Vector2((topRight.x - botLeft.x) * roomSize.x + 2*padding, (topRight.y - botLeft.y) * roomSize.y + 2*padding);
				FocalPoint = v;
				return true;
			}
			return false;
		}
		#endregion room creation

		#region doors

		/// <summary>
		/// Recomputes tight bounds from the rooms present, so unlike ReserveSpaceWithoutUpdates it
		/// can shrink the map; with no rooms the bounds collapse to the origin.
		/// </summary>
		void ResizeToUsedArea(bool updatePositionsIfRequired = true)
		{
			Loc nbl = Loc.Zero, ntr = Loc.Zero;
			if(rooms.Count != 0) {
				bool first = true;
				foreach(Loc loc in rooms.Keys) {
					if(first) {
						nbl = loc;
						ntr = loc;
						first = false;
					} else {
						nbl.x = Math.Min(nbl.x, loc.x);
						nbl.y = Math.Min(nbl.y, loc.y);
						ntr.x = Math.Max(ntr.x, loc.x);
						ntr.y = Math.Max(ntr.y, loc.y);
					}
				}
			}
			// Nothing happens when the bounds are unchanged, which also skips the position update.
			if(nbl != botLeft || ntr != topRight) {
				Vector2 v = FocalPoint;
				botLeft = nbl;
				topRight = ntr;
				mapRT.sizeDelta = new Vector2((topRight.x - botLeft.x) * roomSize.x + 2*padding, (topRight.y - botLeft.y) * roomSize.y + 2*padding);
				FocalPoint = v;
				
				// Now ensure we're not panned beyond the bounds of the view
				Vector2 clampedFocalPoint = ClampBoardPointToCameraBounds(v);
				// If the kept focal point now falls outside the allowed area, an animated pan
				// brings it back.
				if(clampedFocalPoint != v) {
					Pan(clampedFocalPoint, false);
				}

				if(updatePositionsIfRequired) UpdateAllPositions();
			}
		}

		private void DestroyRooms() {
			foreach(var rv in rooms.Values) {
				Destroy(rv.gameObject);
			}
			rooms.Clear();
		}

		public void SkipAllAnimations() {
			foreach(RoomView rv in rooms.Values) {
				foreach(DoorView dv in rv.doors) {
					dv.SkipAnimations();
				}
			}
		}

		/// <summary>
		/// Full rebuild from the game state: rooms are recreated, bounds fitted to them, pawns
		/// matched to players, and only then are positions, route and doors updated.
		/// </summary>
		public void SyncToGameView(GameView gv)
		{
			GameState gs = gv.gameState;
			DestroyRooms();
			foreach(KeyValuePair<Loc, IRoom> kvp in gs.map) {
				AddRoomWithoutUpdates(kvp.Key, kvp.Value, false);
			}
			// Positions are not updated here because UpdateAllPositions runs below after the pawns
			// exist.
			ResizeToUsedArea(false);
			EnsurePawnsMatchPlayers(gv);
			UpdateAllPositions();
			UpdateAllDoors(gs);
		}

		/// <summary>
		/// First sets the retracted opacity on every door, then lets every room adjust its doors
		/// against the map.
		/// </summary>
		public void UpdateAllDoors(GameState gs)
		{
			float retractedAlpha = normalRetractedAlpha;
			IRoom currRoom = gs.TentativeRoom;
			if(currRoom != null && currRoom.Name == "Dimensional Rift") {
				retractedAlpha = specialRetractedAlpha;
			}
			foreach(RoomView rv in rooms.Values) {
				foreach(DoorView dv in rv.doors) {
					dv.retractedOpacity = retractedAlpha;
					dv.UpdateAppearance();
				}
			}
			foreach(RoomView rv in rooms.Values) {
				rv.AdjustDoors(gs.map);
			}
		}

		/// <summary>
		/// Does nothing for a location with no room view.
		/// </summary>
		public void UpdateDoorsAtLoc(Loc loc, Map map)
		{
			RoomView rv;
			if(rooms.TryGetValue(loc, out rv)) {
				rv.AdjustDoors(map);
			}
		}

		/// <summary>
		/// Chooses what the construction overlay should show: elevator target choice during the
		/// MysticElevator subsequence, a preview at the build location during the Enter phase, and
		/// nothing otherwise.
		/// </summary>
		public void SyncConstruction(GameState gs)
		{
			if(gs.subseq != null && gs.subseqPhase == SubseqPhase.MysticElevator) {
				if(elevatorButtons.Count > 0) {
					MoveElevatorTo(gs.CurrentPlayer.Loc);
				} else {
					StartElevator(gs.CurrentPlayer.Loc, new Room(gs.tilesFound[0]), gs.map);
				}
			} else if(gs.Phase == TurnPhase.Enter) {
				// The build location is the neighbour of the tentative move in the build
				// direction; if it is already previewed with the same tile, the preview is left
				// alone.
				Loc? buildLoc = gs.map.GoFrom(gs.tentativeMove, gs.buildDirection);
				if(buildLoc == null) {
					Debug.LogWarning("Constructing with no Loc");
				} else if(gs.tilesFound.Count < 1) {
					ClearConstruction();
				} else if(ConstructingLoc == buildLoc && ConstructingRoom.GameRoom.Tile == gs.tilesFound[0]) {
					// Do nothing; construction already being shown
				} else {
					StartConstruction(buildLoc.Value, new Room(gs.tilesFound[0]));
				}
			} else {
				ClearConstruction();
			}
		}
		#endregion

		#region touch and gestures

		/// <summary>
		/// Per frame: reads input only while GameView has focus, then advances the pan, rotation
		/// and zoom animations, each preserving the focal point, and finally reports manual
		/// movement if the board moved by anything but an animated pan.
		/// </summary>
		void Update()
		{
			bool boardPanned = lastFrameFocalPoint != FocalPoint;
			float angle = mapRT.localEulerAngles.z;
			float zoom = mapRT.localScale.x;
			if(this.GameView.HasFocus) {

				// A released axis clears the latch; a held axis fires another step only once the
				// previous rotation has finished.
				if(Mathf.Approximately(ViewpointInput.GetAxis("MapRotate"), 0f)) {
					rotationInputActive = false;
				} else if(!rotationInputActive || Mathf.Approximately(desiredRotationDelta, 0f)) {
					if(ViewpointInput.GetAxis("MapRotate") > 0) {
						RotateCW();
						rotationInputActive = true;
					} else if(ViewpointInput.GetAxis("MapRotate") < 0) {
						RotateCCW();
						rotationInputActive = true;
					}
				}

				// The mouse zoom axis is read through Unity's Input and zooms on every frame it is
				// nonzero, with no latch.
				if(Input.GetAxis("Zoom") > 0) {
					ZoomIn();
				} else if(Input.GetAxis("Zoom") < 0) {
					ZoomOut();
				}
				
				if(Mathf.Approximately(ViewpointInput.GetAxis("MapZoom"), 0f)) {
					keyZoomInputActive = false;
				} else if(!keyZoomInputActive || Mathf.Approximately(zoomTarget, zoom)) {
					if(ViewpointInput.GetAxis("MapZoom") > 0) {
						ZoomIn();
						keyZoomInputActive = true;
					} else if(ViewpointInput.GetAxis("MapZoom") < 0) {
						ZoomOut();
						keyZoomInputActive = true;
					}
				}
			}

			// Linear interpolation: with panTime 0.25, after 0.1 s the focal point is 40% of the
			// way to the destination.
			if(Panning) {
				panTimeSoFar += Time.deltaTime;
				float t = Mathf.Min(panTimeSoFar / panTime, 1f);
				FocalPoint = t * panDestination + (1f - t) * panOrigin;
				// Stops ScrollRect inertia from fighting the animation, and the animated move is
				// not counted as manual.
				scrollRect.StopMovement();
				boardPanned = false;
			} else if (this.GameView.HasFocus){
				if(!Mathf.Approximately(ViewpointInput.GetAxis("MapHorizontal"), 0f) ||
				   !Mathf.Approximately(ViewpointInput.GetAxis("MapVertical"), 0f))
				{
					Vector2 corner = mapRT.anchoredPosition;
					// Screen X axis points the opposite direction as our board X axis
					corner.x -= scrollSpeed * ViewpointInput.GetAxis("MapHorizontal") * Time.deltaTime;
					// Both screen and board Y axis increase going up, so these have the same direction
					corner.y -= scrollSpeed * ViewpointInput.GetAxis("MapVertical") * Time.deltaTime;
					mapRT.anchoredPosition = corner;

					boardPanned = true;
				}
			}

			// Each frame rotates by the speed times the frame time, capped at what remains: 90
			// remaining at 90 deg/s and 0.02 s per frame gives 1.8 degrees.
			if(!Mathf.Approximately(desiredRotationDelta, 0f)) {
				Vector2 focalPoint = FocalPoint;
				float rotationSpeed = autoRotating ? autoRotateSpeed : rotateSpeed;
				float delta = Mathf.Min(rotationSpeed * Time.deltaTime, Mathf.Abs(desiredRotationDelta));
				delta *= Mathf.Sign(desiredRotationDelta);
				angle += delta;
				desiredRotationDelta -= delta;
				Vector3 eulers = mapRT.localEulerAngles;
				eulers.z = angle;
				mapRT.localEulerAngles = eulers;
				// Updated on every rotation frame, so the snap below waits until rotation has been
				// idle for autoRotateDelay.
				lastRotationTime = Time.realtimeSinceStartup;
				FocalPoint = focalPoint;
			} else if(allowAutoRotate && !Mathf.Approximately((angle % rotateStep) + 1, 1) && Time.realtimeSinceStartup > lastRotationTime + autoRotateDelay) {
				// Snaps to the nearer multiple of rotateStep: angle 100 with step 90 rotates by
				// -10, and angle 150 rotates by +30.
				float residual = angle % rotateStep;
				float alt = rotateStep - residual;
				if(residual < alt) {
					desiredRotationDelta = -residual;
				} 
				else {
					desiredRotationDelta = alt;
				}
				autoRotating = true;
			}
			if(!Mathf.Approximately(zoomTarget, zoom)) {
				Vector2 focalPoint = FocalPoint;
				// Exponential easing: zoomSpeed 12 at 1/60 s gives a factor of about 1.042 per
				// frame, clamped so it never overshoots the target.
				float factor = Mathf.Pow(zoomSpeed, Time.deltaTime);
				if(zoom > zoomTarget) {
					zoom = Mathf.Max(zoom / factor, zoomTarget);
				} else {
					zoom = Mathf.Min(zoom * factor, zoomTarget);
				}
				mapRT.localScale = zoom * Vector3.one;
				FocalPoint = focalPoint;
			}

			lastFrameFocalPoint = FocalPoint;
			// Tells GameView the player moved the camera, so automatic focusing yields to manual
			// focus.
			if(boardPanned) {
				GameView.one.ManualMovement(); // Switch from auto- to manual-focus
			}
		}

		/// <summary>
		/// Adds to any pending rotation, so repeated presses accumulate, and switches to the normal
		/// rotation speed.
		/// </summary>
		public void RotateBy(float degrees)
		{
			desiredRotationDelta += degrees;
			autoRotating = false;
		}

		/// <summary>
		/// Applies the rotation at once, cancels any pending animated rotation and restarts the
		/// snap delay.
		/// </summary>
		public void RotateByInstant(float degrees)
		{
			Vector2 oldFocus = FocalPoint;
			Vector3 eulers = mapRT.localEulerAngles;
			eulers.z += degrees;
			mapRT.localEulerAngles = eulers;
			FocalPoint = oldFocus;
			desiredRotationDelta = 0;
			lastRotationTime = Time.realtimeSinceStartup;
			autoRotating = false;
		}

		/// <summary>
		/// Only moves the target; Update animates the scale. Example: target 1.9 times 1.2 is
		/// clamped to zoomMax 2.
		/// </summary>
		public void ZoomBy(float factor)
		{
			zoomTarget = Mathf.Clamp(zoomTarget * factor, zoomMin, zoomMax);
		}

		/// <summary>
		/// Sets both the target and the scale immediately, so Update has nothing left to animate.
		/// </summary>
		public void ZoomByInstant(float factor)
		{
			zoomTarget = Mathf.Clamp(zoomTarget * factor, zoomMin, zoomMax);
			Vector2 oldFocus = FocalPoint;
			mapRT.localScale = zoomTarget * Vector3.one;
			FocalPoint = oldFocus;
		}

		/// <summary>
		/// Positive z rotation is counterclockwise in Unity, so clockwise is a negative step.
		/// </summary>
		public void RotateCW() {
			RotateBy(-rotateStep);
		}
		public void RotateCCW() {
			RotateBy(rotateStep);
		}
		public void ZoomIn() {
			ZoomBy(zoomStep);
		}
		public void ZoomOut() {
			ZoomBy(1f/zoomStep);
		}

		/// <summary>
		/// Clamping first means the camera pans only as far as the map bounds allow, not
		/// necessarily onto loc itself.
		/// </summary>
		public void PanTo(Loc loc, bool instant = false)
		{
			// Clamp the loc so it is always visible in the camera
			Vector2 clampedLocationPosition = ClampBoardPointToCameraBounds(new Vector2(loc.x, loc.y));
            Pan(clampedLocationPosition, instant);
		}

		/// <summary>
		/// An instant pan also marks any running animated pan as finished; otherwise the animation
		/// starts from the current focal point.
		/// </summary>
		void Pan(Vector2 boardPosition, bool instant)
		{
			if(instant) {
				FocalPoint = boardPosition;
				panTimeSoFar = panTime;
			} else {
				panOrigin = FocalPoint;
				panDestination = boardPosition;
				panTimeSoFar = 0f;
			}
		}

		/// <summary>
		/// Dividing by the parent's lossy scale converts screen pixels into the parent's local
		/// units. The move is clamped through FocalPoint, and any animated pan is cancelled.
		/// </summary>
		public void PanByTouchDeltaInstant(Vector2 screenDelta)
		{
			var scale = mapRT.parent.lossyScale;
			var mapDelta = new Vector2(screenDelta.x / scale.x, screenDelta.y / scale.y) ;
			// The moved position is scaled and rotated, so it is clamped as a focal point on the board.
			mapRT.anchoredPosition += mapDelta;
            FocalPoint = ClampBoardPointToCameraBounds(FocalPoint);
			panTimeSoFar = panTime;
		}
		#endregion
	}
}
