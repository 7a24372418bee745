/*
 * Keyboard navigation for a form. Return clicks the onEnter button. Tab moves the selection to the
 * next active control in controls, wrapping around, or, when that array is empty, to the
 * selectable below the current one. Moving onto an InputField also sends it a click so that it
 * takes text focus.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class TabNavigator : MonoBehaviour
{
	private EventSystem system;
	public Selectable[] controls;
	public Button onEnter;
	void OnEnable()
	{
		// This caches the EventSystem that is current when the component is enabled.
		system = EventSystem.current;
	}

	// Update is called once per frame
	void Update()
	{
		if (Input.GetKeyDown(KeyCode.Return) && onEnter != null)
		{
			onEnter.OnPointerClick(new PointerEventData(system));
		}
		else if (Input.GetKeyDown(KeyCode.Tab))
		{
			if (controls != null && controls.Length > 0)
			{
				int focusedIndex = 0;
				Selectable curController = null;
				var curControl = system.currentSelectedGameObject;
				if (curControl != null)
					curController = curControl.GetComponent<Selectable>();
				if (curController != null)
				{
					// focusedIndex ends one past the matched control, and if the selection is not
					// in the list it ends at controls.Length, which wraps to 0 below.
					for (; focusedIndex < controls.Length; focusedIndex++)
					{
						if (controls[focusedIndex] == curController)
						{
							focusedIndex++;
							break;
						}
					}
				}
				int offsetIndex = 0;
				// Inactive controls are skipped; e.g. with 3 controls, the current one at index 2
				// and index 0 inactive, the search lands on 3+1, which selects index 1.
				for (; offsetIndex < controls.Length; offsetIndex++)
				{
					if (controls[(focusedIndex + offsetIndex) % controls.Length].gameObject.activeInHierarchy)
					{
						break;
					}
				}
				// If no control is active, offsetIndex equals the length, and the modulo picks the
				// control after the current one anyway.
				focusedIndex += offsetIndex;

				Selectable sel = controls[focusedIndex % controls.Length];
				InputField f = null;
				if (sel != null)
					f = sel.GetComponent<InputField>();
				if (f != null)
				{
                    f.OnPointerClick(new PointerEventData(system));
				}
				system.SetSelectedGameObject(sel.gameObject, new BaseEventData(system));
			}
			else
			{
				var curControl = system.currentSelectedGameObject;
				Selectable sel = curControl != null ? curControl.GetComponent<Selectable>() : null;
				// With no controls list, the code falls back to the selectable's navigation
				// neighbour below.
				Selectable next = sel != null ? sel.FindSelectableOnDown() : null;
				if (next != null)
				{
					InputField f = next.GetComponent<InputField>();
					if (f != null)
					{
						f.OnPointerClick(new PointerEventData(system));
					}
					system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
				}
			}
		}
	}
}
