// Stand-in for UnityEngine.UI (Unity UI): the components hold their values (text, colour, sprite, isOn...)
// and raise their events: Button.onClick on a click, Toggle.onValueChanged when isOn changes. Selection goes
// through EventSystem.current; nothing is drawn or laid out.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI {
	public abstract class Graphic : UIBehaviour {
		public virtual Color color { get; set; } = Color.white;
		public virtual Material material { get; set; }
		/// <summary>
		/// Sets color at once, ignoring duration and ignoreTimeScale; Unity tweens the
		/// CanvasRenderer colour over time and leaves color unchanged.
		/// </summary>
		public void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) {
			color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, color.a);
		}
	}

	public abstract class MaskableGraphic : Graphic { }

	public class Image : MaskableGraphic {
		public Sprite sprite { get; set; }
	}

	public class RawImage : MaskableGraphic { }

	public class Text : MaskableGraphic {
		public virtual string text { get; set; } = "";
	}

	public class Selectable : UIBehaviour {
		public bool interactable { get; set; } = true;
		public Image image { get { return GetComponent<Image>(); } }
		/// <summary>
		/// Always null here; Unity follows the selectable's navigation settings.
		/// </summary>
		public Selectable FindSelectableOnDown() { return null; }
		public virtual void Select() {
			if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
		}
	}

	public class Button : Selectable, IPointerClickHandler {
		[Serializable] public class ButtonClickedEvent : UnityEvent { }

		public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

		public virtual void OnPointerClick(PointerEventData eventData) {
			if (gameObject.activeInHierarchy && interactable) onClick.Invoke();
		}
	}

	public class Toggle : Selectable {
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }

		public ToggleEvent onValueChanged = new ToggleEvent();
		bool on;

		public bool isOn {
			get { return on; }
			set {
				if (on == value) return;
				on = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class InputField : Selectable, IPointerClickHandler {
		[Serializable] public class SubmitEvent : UnityEvent<string> { }

		public string text { get; set; } = "";
		public bool isFocused {
			get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
		}
		public virtual void OnPointerClick(PointerEventData eventData) { Select(); }
	}

	public class Scrollbar : Selectable { }

	public class ScrollRect : UIBehaviour {
		public enum ScrollbarVisibility { Permanent, AutoHide, AutoHideAndExpandViewport }

		public RectTransform viewport { get; set; }
		public Scrollbar horizontalScrollbar { get; set; }
		public Scrollbar verticalScrollbar { get; set; }
		public ScrollbarVisibility horizontalScrollbarVisibility { get; set; }
		public ScrollbarVisibility verticalScrollbarVisibility { get; set; }
		/// <summary>
		/// Empty here; Unity stops the scroll's velocity.
		/// </summary>
		public void StopMovement() { }
	}

	public static class LayoutRebuilder {
		public static void MarkLayoutForRebuild(RectTransform rect) { }
	}
}
