/*
 * Displays one map room. Setting GameRoom fills the feature, scroll, writing and title from the
 * tile, shows a door view for each tile door, and turns the whole view 90 degrees per tile
 * rotation. Door views are indexed in the tile's own frame, so door calls rotate an index by
 * tileRotation into a map direction before asking the map or GameView. AdjustDoors retracts each
 * door whose neighboring location is occupied or under construction, and for tunnel tiles it
 * rewires each door to the room on the far side.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TMPro;

namespace Calvabex.GemRush {

public class RoomView : MonoBehaviour {
	public MapView mapView;
	public Loc loc;
	public Image feature;
	public Image scroll;
	public Image writing;
	public Image scrollBg;
	public DoorView[] doors;
	public TextMeshProUGUI title;
	public Slideshow buildAnim;
	public SoundEffect buildSound;
	
	private int tileRotation;
	private IRoom _gameRoom;
	
	public virtual IRoom GameRoom {
		get {
			return _gameRoom;
		}
		set {
			_gameRoom = value;
			if (_gameRoom != null) {
				RoomTile tile = _gameRoom.Tile;
				if (tile != null) {
					if (feature != null) {
						feature.sprite = RoomCatalog.FeatureSprite(tile);
						feature.material = RoomCatalog.FeatureMaterial(tile);
					}
					if (scrollBg != null) {
						scrollBg.enabled = (tile.tunnel == Tunnel.None);
					}
					if (scroll != null) {
						if (tile.tunnel == Tunnel.None) {
							scroll.enabled = true;
							scroll.sprite = RoomCatalog.ScrollSprite(tile);
						}
						else {
							scroll.enabled = false;
						}
					}
					if (writing != null) {
						if (tile.tunnel == Tunnel.None) {
							writing.enabled = true;
							writing.sprite = RoomCatalog.WritingSprite(tile);
						}
						else {
							writing.enabled = false;
						}
					}
					if (title != null) {
						title.text = tile.name;
					}
					
					// Every door view is hidden first, so only doors listed on the new tile
					// reappear.
					foreach (DoorView door in doors) {
						if (door != null) {
							door.gameObject.SetActive(false);
						}
					}
					foreach (Door door in tile.doors) {
						int facingIndex = (int)door.direction;
						if (facingIndex >= 0 && facingIndex < doors.Length && doors[facingIndex] != null)
						{
							doors[facingIndex].DisplayDoor(door);
							if (tile.tunnel == Tunnel.None) {
								doors[facingIndex].gameObject.SetActive(true);
							}
							else {
								doors[facingIndex].MoveInstant(true);
							}
						}
					}
				}
				
				// Rotation is applied only for Room; other IRoom types keep the previous
				// tileRotation and log a warning.
				Room r = value as Room;
				if (r != null) {
					tileRotation = r.tileRotation;
					var rt = GetComponent<RectTransform>();
					Vector3 euler = rt.localEulerAngles;
					euler.z = 90*tileRotation;
					rt.localEulerAngles = euler;
				}
				else {
					Debug.LogWarning("Unsupported room", this.gameObject);
				}
			}
		}
	}
	
	private void Awake() {
		for (int i = 0; i < doors.Length; i++) {
			doors[i].originRoom = this;
			doors[i].doorNum = i;
		}
	}
	public void AdjustDoors(Map map=null) {
		if (mapView == null) {
			// Debug only (when testing prefab alone)
			for (int i = 0; i < doors.Length; i++) {
				doors[i].retract = true;
			}
		}
		else {
			var gameState = GameView.one.gameState;
			// An explicit map wins, and the live game map is used otherwise. If neither exists,
			// map stays null.
			if (map == null && gameState != null) map = GameView.one.gameState.map;
			for (int i = 0; i < doors.Length; i++) {
				Direction rotatedDir = Directions.RotateBy((Direction)i, tileRotation);
				if (GameRoom.Tile.tunnel != Tunnel.None) {
					// A tunnel door is shown only when passing through the tunnel exit reaches a
					// room with a door facing back. Otherwise it is hidden and moved, and
					// retraction is skipped for it.
					LocAndFacing? exiting = map.GoThrough(loc, GameRoom.TunnelExit(rotatedDir), false);
					Room other = null;
					Door otherDoor = null;
					if (exiting.HasValue) other = map[exiting.Value.loc] as Room;
					if (other != null) otherDoor = other.GetDoor(Directions.Reverse(exiting.Value.facing));
					doors[i].gameObject.SetActive(otherDoor != null);
					
					if (otherDoor == null) {
						doors[i].MoveInstant(true);
						continue;
					}
					else {
						// also adjust the connected room's doors
						doors[i].DisplayDoor(otherDoor);
						// The door view then belongs to the far room and takes that room's own
						// door number, undoing that room's rotation.
						mapView.rooms.TryGetValue(exiting.Value.loc, out doors[i].originRoom);
						doors[i].doorNum = (int)Directions.RotateBy(Directions.Reverse(exiting.Value.facing), -other.tileRotation);
					}
				}
				LocAndFacing neighborLoc = new LocAndFacing(loc, rotatedDir);
				neighborLoc.Step(1);
				// Retracts when the adjacent location holds something or is the one being built.
				doors[i].retract = map[neighborLoc.loc] != null || mapView.ConstructingLoc == neighborLoc.loc;
			}
		}
	}
	public void Move() {
		if (mapView != null) {
			mapView.GameView.MoveTo(loc);
		}
	}
	public void DoorUsed(int doorNum) {
		if (mapView != null) {
			Direction rotatedDir = Directions.RotateBy((Direction)doorNum, tileRotation);
			mapView.GameView.UseDoor(loc, rotatedDir);
		}
	}
	public void ShowDetail() {
		GameView.one.ShowRoomDetail(GameRoom.Tile);
	}

	public void PlayBuildAnimation() {
		StartCoroutine(BuildAnimation());
	}
	private IEnumerator BuildAnimation() {
		if (buildAnim != null) {
			buildAnim.Play(0);
		}
		if (buildSound != null) {
			buildSound.PlaySound();
		}

		RectTransform rt = GetComponent<RectTransform>();
		if (rt != null) {
			// Starts 4% oversized and eases back to normal scale over 0.15 s.
			rt.localScale = Vector3.one*1.04f;
			LeanTween.scale(rt, Vector3.one, 0.15f).setEase(LeanTweenType.easeInCubic);
		}

		foreach (DoorView door in doors) {
			door.MoveInstant(true);
		}

		// All the work above runs immediately when the coroutine starts, and the coroutine ends
		// after one frame.
		yield return null;
	}
}

}
