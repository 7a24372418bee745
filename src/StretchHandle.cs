/*
 * Drag handle that resizes one or more RectTransforms by how far the pointer has moved since the
 * drag began. OnBeginDrag records the start point and each box's size. OnDrag turns the world
 * displacement into local units, applies dragMultiplier and clamps the result so the first box
 * stays within minSize and maxSize. It then adds that same delta to every box's start size on the
 * enabled axes. DuringDrag fires only when the delta changes, and hovering swaps in an optional
 * cursor.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class StretchHandle : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler
{
	/// <summary>
	/// These are flags, and Both combines the two bits, so each axis is tested with a bitwise AND.
	/// </summary>
	public enum Mode { None = 0, Horizontal = 1 << 0, Vertical = 1 << 1, Both = Horizontal | Vertical }
	public RectTransform[] stretchBoxes;
	public PointerEventData.InputButton mouseButton;
	public Texture2D cursor;
	public Vector2 cursorHotspot;
	public Mode axes = Mode.Both;
	public Vector2 minSize = Vector2.zero;
	public Vector2 maxSize = new Vector2(float.PositiveInfinity, float.PositiveInfinity);
	/// <summary>
	/// The default flips y, so dragging downward, where world y falls, grows the height.
	/// </summary>
	public Vector2 dragMultiplier = new Vector2(1, -1);
	private Vector3 dragStartPoint;
	private Vector2[] startSize;
    /// <summary>
    /// This guards OnDrag and is false when the drag began with no boxes or with a pointer that
    /// could not be mapped.
    /// </summary>
    private bool dragValid = false;
	public UnityEvent DuringDrag;
    private Vector2 lastDelta;

    public void OnBeginDrag(PointerEventData eventData)
    {
		if (eventData.button != mouseButton) return;
        Vector3 point;
        if (stretchBoxes.Length > 0 && DragWorldPoint(eventData, out point))
		{
			dragValid = true;
			dragStartPoint = point;
			lastDelta = Vector2.zero;
			startSize = new Vector2[stretchBoxes.Length];
			for (int a = 0; a < stretchBoxes.Length; a++)
            {
				// Sizes are captured once, so every frame of the drag is measured from the same
				// base rather than adding up.
				startSize[a] = stretchBoxes[a].rect.size;
            }
		}
		else
        {
			dragValid = false;
        }
    }
	public void OnEndDrag(PointerEventData eventData)
	{
		if (eventData.button != mouseButton) return;
		dragValid = false;
	}
	public void OnDrag(PointerEventData eventData)
	{
		if (eventData.button != mouseButton) return;
		if (!dragValid) return;
		Vector3 point;
		if (DragWorldPoint(eventData, out point))
		{
			// calculate the displacement being dragged along our world z plane
			Vector3 scale = GetComponent<RectTransform>().lossyScale;
			// Dividing by lossyScale turns world distance into local units; e.g. a world move of
			// 50 at scale 0.5 is 100 local units.
			Vector2 delta = new Vector2(((point.x - dragStartPoint.x) * dragMultiplier.x) / scale.x, ((point.y - dragStartPoint.y) * dragMultiplier.y) / scale.y);
			// The limits come from the first box only; e.g. with minSize.x 100 and a start width
			// of 150, a delta of -80 is clamped to -50 for every box.
			Vector2 minChange = minSize - startSize[0];
			Vector2 maxChange = maxSize - startSize[0];
            delta = new Vector2(Mathf.Clamp(delta.x, minChange.x, maxChange.x), Mathf.Clamp(delta.y, minChange.y, maxChange.y));
            if ((axes & Mode.Horizontal) == Mode.None)
				delta.x = 0;
			if ((axes & Mode.Vertical) == Mode.None)
				delta.y = 0;
            // Resizing and the event are skipped when the clamped delta has not changed since the
            // last frame.
            if (lastDelta != delta)
			{
				lastDelta = delta;
                for (int a = 0; a < startSize.Length; a++)
                {
					if ((axes & Mode.Horizontal) != Mode.None)
						stretchBoxes[a].SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, startSize[a].x + delta.x);
					if ((axes & Mode.Vertical) != Mode.None)
						stretchBoxes[a].SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, startSize[a].y + delta.y);
				}

				if (DuringDrag != null)
					DuringDrag.Invoke();
			}
		}
	}

	private bool DragWorldPoint(PointerEventData eventData, out Vector3 worldPoint)
	{
		return RectTransformUtility.ScreenPointToWorldPointInRectangle(GetComponent<RectTransform>(), eventData.position, eventData.pressEventCamera, out worldPoint);
	}

    public void OnPointerEnter(PointerEventData eventData)
    {
		if (cursor != null)
			Cursor.SetCursor(cursor, cursorHotspot, CursorMode.Auto);
	}

    public void OnPointerExit(PointerEventData eventData)
    {
		// Passing null restores the default system cursor.
		if (cursor != null)
			Cursor.SetCursor(null, Vector2.zero, CursorMode.Auto);
	}
}
