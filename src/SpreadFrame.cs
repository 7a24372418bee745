/*
 * UI frame that holds one content object inside a Spread, glides its RectTransform toward a
 * desired anchored position and forwards pointer events for that content to the parent Spread.
 * Setting DesiredPosition starts a linear move lasting moveDuration seconds from the current spot.
 * It jumps at once instead on the first placement or when moveDuration is not positive. Update
 * uses up any pending delay first and then advances the move. When dragType allows, left-button
 * drags pin the frame under the pointer and pause the glide. DragToOrder also asks the Spread to
 * reorder by position, and ending a drag glides the frame back toward DesiredPosition.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SpreadFrame : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IDragHandler, IBeginDragHandler, IEndDragHandler
{
	public GameObject content { get; set; }
	private Spread parentSpread;
	public enum DragType
	{
		None,
		DragToOrder,
		DragNoEffect,
	}
	public DragType dragType;
	private bool dragging;
	private Vector3 dragOffset;

	public float moveDuration; // seconds
	/// <summary>
	/// This stays false until the first placement, so the first DesiredPosition assignment jumps
	/// instead of gliding from the default position.
	/// </summary>
	private bool hasValidPosition;
	private Vector2 _desiredPosition;
	public Vector2 DesiredPosition
	{
		get
		{
			return _desiredPosition;
		}
		set
		{
			if (!hasValidPosition || moveDuration <= 0)
			{
				MoveInstantlyTo(value);
			}
			else
			{
				// The glide restarts from wherever the frame is now, so changing the target
				// mid-move stays continuous.
				SetMoveOrigin();
				_desiredPosition = value;
			}
		}
	}

	private Vector2 oldPosition;
	private float timeSpentMoving;
	public void MoveInstantlyTo(Vector2 newPosition)
	{
		GetComponent<RectTransform>().anchoredPosition = newPosition;
		hasValidPosition = true;
		// Setting timeSpentMoving to moveDuration marks the move as finished, so Update stops
		// interpolating.
		timeSpentMoving = moveDuration;
		_desiredPosition = newPosition;
	}

	private void SetMoveOrigin()
	{
		oldPosition = GetComponent<RectTransform>().anchoredPosition;
		timeSpentMoving = 0;
	}

	private float delay;
	public void DelayMovement(float seconds)
	{
		// Delays add up; e.g. two calls of 0.2 hold the glide for 0.4 seconds.
		delay += seconds;
	}

	void Start()
	{
		parentSpread = GetComponentInParent<Spread>();
	}

    void Update()
    {
		// While the frame is dragged, neither the delay nor the glide time advances.
		if (dragging) return;
		float timeLeft = Time.deltaTime;
		if (delay > 0)
		{
			delay -= timeLeft;
			// Frame time left over past the end of the delay goes to movement; e.g. a delay of
			// 0.01 with deltaTime 0.016 leaves 0.006 seconds of motion.
			if (delay < 0)
			{
				timeLeft = -delay;
				delay = 0;
			}
			else
			{
				timeLeft = 0;
			}
		}
		if (timeSpentMoving < moveDuration)
		{
			timeSpentMoving += timeLeft;
			// The interpolation is linear and clamped at 1; e.g. moveDuration 0.5 with 0.25
			// seconds spent places the frame halfway from oldPosition.
			float proportionOfMovement = Mathf.Min(1, timeSpentMoving/moveDuration);
			var dif = DesiredPosition - oldPosition;
			Vector2 newPosition = oldPosition + (proportionOfMovement * dif);
			GetComponent<RectTransform>().anchoredPosition = newPosition;
		}
    }

	public void OnPointerEnter(PointerEventData eventData)
	{
		if (parentSpread != null && content != null)
		{
			parentSpread.ContentEnter(content);
		}
	}

	public void OnPointerExit(PointerEventData eventData)
	{
		if (parentSpread != null && content != null)
		{
			parentSpread.ContentExit(content);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Only left-button clicks reach the Spread.
		if (eventData.button != PointerEventData.InputButton.Left) return;
		if (parentSpread != null && content != null)
		{
			parentSpread.ContentClick(content);
		}
	}
	public void OnPointerDown(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;
		if (parentSpread != null && content != null)
		{
			parentSpread.ContentDown(content);
		}
	}
	public void OnPointerUp(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;
		if (parentSpread != null && content != null)
		{
			parentSpread.ContentUp(content);
		}
	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;
		if (dragType == DragType.None) return;
		dragging = true;
		Vector3 point;
		if (DragWorldPoint(eventData, out point))
		{
			// The grab offset is kept so that the frame's pivot does not jump onto the pointer.
			dragOffset = GetComponent<RectTransform>().position - point;
		}
		else
		{
			dragOffset = Vector3.zero;
		}
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;
		dragging = false;
		if (dragType == DragType.None) return;
		// The glide restarts from where the frame was dropped and heads toward DesiredPosition
		// (at once with no glide time).
		DesiredPosition = _desiredPosition;
	}
	
	public void OnDrag(PointerEventData eventData)
	{
		if (eventData.button != PointerEventData.InputButton.Left) return;
		if (dragType == DragType.None) return;
		Vector3 point;
		if (DragWorldPoint(eventData, out point))
		{
			RectTransform trans = GetComponent<RectTransform>();
			trans.position = point + dragOffset;
			if (dragType == DragType.DragToOrder)
			{
				// Reordering uses the anchored position, which is the same space as
				// DesiredPosition.
				parentSpread.ReorderByPosition(content, trans.anchoredPosition);
			}
		}
	}
	private bool DragWorldPoint(PointerEventData eventData, out Vector3 worldPoint)
	{
		// Projects the screen point onto this rectangle's plane through the camera that pressed,
		// and returns false when the point cannot be mapped.
		return RectTransformUtility.ScreenPointToWorldPointInRectangle(GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out worldPoint);
	}
}
