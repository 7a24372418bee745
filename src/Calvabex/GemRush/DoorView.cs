using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;

namespace Calvabex.GemRush {

/// <summary>
/// One door of a RoomView: shows the door's gem cost and points, and passes a left click to
/// originRoom.DoorUsed(doorNum). A retracted door slides by retractOffset and fades to
/// retractedOpacity.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class DoorView : MonoBehaviour, IPointerClickHandler {
	public RoomView originRoom; // a field, so the map can hand it out by reference
	public int doorNum;
	public GemView[] costGems;
	public TextMeshProUGUI points;
	public Vector2 retractOffset;
	public float retractedOpacity;
	public float moveTime = 0.3f;

	private bool _retract;
	private Vector2 openPosition;
	private bool initialized;

	/// <summary>Changing it animates the door to its new look.</summary>
	public bool retract {
		get { return _retract; }
		set {
			if (_retract != value) {
				_retract = value;
				UpdateAppearance();
			}
		}
	}

	void Awake() {
		Init();
	}

	void Init() {
		if (!initialized) {
			initialized = true;
			openPosition = GetComponent<RectTransform>().anchoredPosition;
		}
	}

	public void DisplayDoor(Door door) {
		int i = 0;
		foreach (Gem gem in door.cost) {
			if (i < costGems.Length) costGems[i].ShowGem(gem);
			i++;
		}
		for (; i < costGems.Length; i++) {
			costGems[i].Hide();
		}
		if (points != null) {
			points.text = door.points.ToString();
		}
	}

	Vector2 TargetPosition { get { return _retract ? openPosition + retractOffset : openPosition; } }
	float TargetOpacity { get { return _retract ? retractedOpacity : 1f; } }

	/// <summary>Tweens position and opacity to the current retract state.</summary>
	public void UpdateAppearance() {
		Init();
		LeanTween.cancel(gameObject);
		LeanTween.move(GetComponent<RectTransform>(), TargetPosition, moveTime);
		LeanTween.alphaCanvas(GetComponent<CanvasGroup>(), TargetOpacity, moveTime);
	}

	/// <summary>Sets the retract state and snaps to it.</summary>
	public void MoveInstant(bool retracted) {
		_retract = retracted;
		MoveInstant();
	}

	/// <summary>Snaps to the current retract state, with no tween.</summary>
	public void MoveInstant() {
		Init();
		LeanTween.cancel(gameObject);
		GetComponent<RectTransform>().anchoredPosition = TargetPosition;
		GetComponent<CanvasGroup>().alpha = TargetOpacity;
	}

	public void SkipAnimations() {
		MoveInstant();
	}

	public void OnPointerClick(PointerEventData eventData) {
		if (eventData.button != PointerEventData.InputButton.Left) return;
		originRoom.DoorUsed(doorNum);
	}
}

}
