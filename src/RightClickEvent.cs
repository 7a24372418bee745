/*
 * Invokes onRightClick when this element is clicked with the right mouse button and ignores every
 * other button.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class RightClickEvent : MonoBehaviour, IPointerClickHandler
{
	public Button.ButtonClickedEvent onRightClick;

	public void OnPointerClick(PointerEventData eventData)
	{
		if (eventData.button == PointerEventData.InputButton.Right)
		{
			onRightClick.Invoke();
		}
	}
}
