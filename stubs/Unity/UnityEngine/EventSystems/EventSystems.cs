// Stand-in for UnityEngine.EventSystems (Unity UI): the current EventSystem with its selected object, the
// event data handed to pointer handlers, and the handler interfaces. No pointer exists, so clicks come only
// from code calling the handlers.
using System;

namespace UnityEngine.EventSystems {
	public class UIBehaviour : MonoBehaviour { }

	public class EventSystem : UIBehaviour {
		static EventSystem currentSystem;
		public static EventSystem current { get { return currentSystem; } }
		/// <summary>
		/// Unity makes an EventSystem current when it is enabled. Here the first one constructed
		/// stays current until it is destroyed, whether it is enabled or not.
		/// </summary>
		public EventSystem() { if (ReferenceEquals(currentSystem, null) || currentSystem.destroyed) currentSystem = this; }

		public GameObject currentSelectedGameObject { get; private set; }
		/// <summary>
		/// Unity also sends a deselect event to the old object and a select event to the new one.
		/// This stub only stores the new object.
		/// </summary>
		public void SetSelectedGameObject(GameObject selected, BaseEventData pointer) { currentSelectedGameObject = selected; }
		public void SetSelectedGameObject(GameObject selected) { currentSelectedGameObject = selected; }
	}

	public abstract class AbstractEventData { }

	public class BaseEventData : AbstractEventData {
		public BaseEventData(EventSystem eventSystem) { }
	}

	public class PointerEventData : BaseEventData {
		public enum InputButton { Left = 0, Right = 1, Middle = 2 }

		public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
		public InputButton button { get; set; }
		public Vector2 position { get; set; }
		public Camera pressEventCamera { get; set; }
	}

	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }
}
