/*
 * Displays one player's pawn. Assigning a player records its number and color, and setting the
 * color swaps both sprites. Selecting the pawn sends a ChoosePlayer order for that number. The
 * pawn tracks one PawnOrganizer slot at a time, and position mapping goes through that organizer
 * when there is one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {

public class PawnView : HideScale {
	public Image mainImage;
	public Image dotImage;
	public Image specialFrame;
	public PawnOrganizer currentOrganizer;
	/// <summary>
	/// -1 means no slot, or the organizer's overflow.
	/// </summary>
	public int organizerSlot = -1;

	[HideInInspector]
	public GameView gameView;

	private Gem _colorGem;
	private int _playerNum;

	public Gem colorGem {
		get { return _colorGem; }
		set {
			_colorGem = value;
			mainImage.sprite = GemCatalog.PlayerSprite(_colorGem);
			dotImage.sprite = GemCatalog.DotSprite(_colorGem);
		}
	}
	public int playerNum { get { return _playerNum; } }
	public Player player {
		set {
			_playerNum = value.playerNum;
			colorGem = value.colorGem;
		}
	}
	public void SetSpecialFrame(Sprite specialFrameSprite) {
		if (specialFrame != null) {
			specialFrame.sprite = specialFrameSprite;
			specialFrame.enabled = (specialFrameSprite != null);
		}
	}
	public void Select() {
		Debug.Log("Pawn selected?");
		gameView.TryOrder(new Order(OrderType.ChoosePlayer, new int[] { playerNum }));
	}
	
	public void AddToOrganizer(PawnOrganizer org) {
		// Reassigning to the same organizer does nothing; clearing it does not reparent the
		// transform.
		if (org != currentOrganizer) {
			currentOrganizer = org;
			if (org != null) {
				organizerSlot = org.Add(this.transform);
				// Zeroed so the pawn sits at the slot's origin.
				GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			}
			else {
				organizerSlot = -1;
			}
		}
	}
	public void Front() {
		if (currentOrganizer != null) {
			currentOrganizer.BringToFront(organizerSlot);
		}
	}
	public Vector2 MapCoordinates() {
		if (currentOrganizer == null) {
			return GetComponent<RectTransform>().anchoredPosition;
		}
		else {
			return currentOrganizer.MapCoordinates(organizerSlot);
		}
	}
}

}
