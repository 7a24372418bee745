/*
 * Places pawn transforms into a fixed list of slot transforms. It uses the first slot with no
 * children and falls back to the overflow transform when every slot is occupied, with index -1
 * standing for overflow. Slots are emptied once, on Awake or on the first empty-slot lookup,
 * whichever comes first.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Calvabex.GemRush {
public class PawnOrganizer : MonoBehaviour {
	public List<Transform> slots;
	public Transform overflow;

	private bool initialized;
	
	/// <summary>
	/// Any negative index maps to overflow; an index at or past slots.Count throws.
	/// </summary>
	public Transform this[int slotIndex] {
		get {
			if (slotIndex >= 0) {
				return slots[slotIndex];
			}
			else {
				return overflow;
			}
		}
	}

	public int NextEmptyIndex() {
		Init();
		for (int i = 0; i < slots.Count; i++) {
			if (slots[i].childCount == 0) {
				return i;
			}
		}
		return -1;
	}
	public Transform NextEmptySlot() {
		return this[NextEmptyIndex()];
	}

	/// <summary>Returns the index of the slot the child was put into.</summary>
	public int Add(Transform toAdd) {
		int slot = NextEmptyIndex();
		toAdd.SetParent(this[slot], false);
		return slot;
	}

	public void BringToFront(int slotIndex) {
		if (slotIndex >= 0) {
			slots[slotIndex].SetAsLastSibling();
		}
	}

	public Vector2 MapCoordinates(int slotIndex) {
		RectTransform rt = this.GetComponent<RectTransform>();
		Vector2 origin = rt.anchoredPosition;
		if (slotIndex >= 0) {
			Vector2 offset = this[slotIndex].GetComponent<RectTransform>().anchoredPosition;
			// The slot's offset is rotated by the organizer's z angle before being added to the
			// organizer's anchored position.
			origin += offset.Rotate(rt.localEulerAngles.z);
		}
		return origin;
	}

	private void Init() {
		if (!initialized) {
			initialized = true;
			// clear out slots
			foreach (Transform slot in slots) {
				// Backwards, as each destroy shifts the children after it.
				for (int i = slot.childCount - 1; i >= 0; i--) {
					DestroyImmediate(slot.GetChild(i).gameObject);
				}
			}
		}
	}
	private void Awake() {
		Init();
	}
}

}
