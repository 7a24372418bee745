using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lays content (cards, room tiles) out in a row. Each content object sits in its own
/// SpreadFrame, made from frameTemplate; frame i goes to frameTemplate's anchored position plus
/// i times the offset. The offset is maxOffset, shrunk when the row would not fit in this rect.
/// The order of the frames is the order of the contents; dragging a DragToOrder frame changes it.
/// </summary>
public class Spread : MonoBehaviour
{
	public RectTransform frameTemplate;
	public Vector2 maxOffset;

	public event Action<GameObject> onClick;
	public event Action<Rect> onBoundsChange;

	private readonly List<SpreadFrame> frames = new List<SpreadFrame>();
	private Vector2 offset;
	public Rect Bounds { get; private set; }

	public int Count { get { return frames.Count; } }
	public GameObject this[int index] { get { return frames[index].content; } }

	/// <summary>The components of type T on the contents, in spread order.</summary>
	public IEnumerable<T> Contents<T>()
	{
		foreach (var frame in frames)
		{
			T component = frame.content.GetComponent<T>();
			if (component != null) yield return component;
		}
	}

	/// <returns>False when the content is already in the spread.</returns>
	public bool Add(GameObject content, bool animate)
	{
		if (!AddFrame(content, animate)) return false;
		UpdatePositions(!animate);
		return true;
	}

	public void AddRange(IEnumerable<GameObject> contents, bool animate = true)
	{
		foreach (var content in contents)
		{
			AddFrame(content, animate);
		}
		UpdatePositions(!animate);
	}

	private bool AddFrame(GameObject content, bool animate)
	{
		if (IndexOf(content) >= 0) return false;
		RectTransform frameRT = Instantiate(frameTemplate, transform, false);
		frameRT.gameObject.SetActive(true);
		SpreadFrame frame = frameRT.GetComponent<SpreadFrame>();
		frame.content = content;
		// An animated add glides the new frame in from where the content was shown before.
		if (animate && content.transform.parent != null)
		{
			frameRT.position = content.transform.position;
			frame.MoveInstantlyTo(frameRT.anchoredPosition);
		}
		// Local values are kept, so a scale set for the frame (as the Scrying Pool does) holds.
		content.transform.SetParent(frameRT, false);
		if (!animate) content.transform.localPosition = Vector3.zero;
		frames.Add(frame);
		return true;
	}

	/// <summary>
	/// Takes the content's frame out of the spread. The content itself is not destroyed: when it
	/// still sits in the frame, it is moved up to the spread first.
	/// </summary>
	public bool Remove(GameObject content)
	{
		int index = IndexOf(content);
		if (index < 0) return false;
		if (content.transform.parent == frames[index].transform)
		{
			content.transform.SetParent(transform, true);
		}
		DestroyFrame(index);
		UpdatePositions(false);
		return true;
	}

	/// <summary>Destroys the frame at index together with its content.</summary>
	public void RemoveAt(int index)
	{
		DestroyFrame(index);
		UpdatePositions(false);
	}

	/// <summary>Destroys every frame together with its content.</summary>
	public void Clear()
	{
		while (frames.Count > 0)
		{
			DestroyFrame(frames.Count - 1);
		}
		UpdatePositions(true);
	}

	private void DestroyFrame(int index)
	{
		var frame = frames[index];
		frames.RemoveAt(index);
		Destroy(frame.gameObject);
	}

	private int IndexOf(GameObject content)
	{
		return frames.FindIndex(f => f.content == content);
	}

	private Vector2 SlotPosition(int index)
	{
		return frameTemplate.anchoredPosition + index * offset;
	}

	public void UpdatePositions(bool instant)
	{
		Vector2 spreadSize = GetComponent<RectTransform>().rect.size;
		Vector2 frameSize = frameTemplate.rect.size;
		// Along each axis the row may use this rect's size less one frame.
		offset = new Vector2(Fit(maxOffset.x, spreadSize.x - frameSize.x), Fit(maxOffset.y, spreadSize.y - frameSize.y));
		for (int i = 0; i < frames.Count; i++)
		{
			// Later frames are drawn over earlier ones.
			frames[i].transform.SetAsLastSibling();
			if (instant)
			{
				frames[i].MoveInstantlyTo(SlotPosition(i));
			}
			else
			{
				frames[i].DesiredPosition = SlotPosition(i);
			}
		}

		// Bounds are measured from this rect's bottom-left corner, with the frames anchored at a
		// point as frameTemplate is. An empty spread has an empty rect at the first slot.
		Vector2 anchor = frameTemplate.anchorMin, pivot = frameTemplate.pivot;
		Vector2 corner = new Vector2(anchor.x * spreadSize.x - pivot.x * frameSize.x, anchor.y * spreadSize.y - pivot.y * frameSize.y)
			+ frameTemplate.anchoredPosition;
		var bounds = new Rect(corner, Vector2.zero);
		if (frames.Count > 0)
		{
			Vector2 span = (frames.Count - 1) * offset;
			bounds = new Rect(corner.x + Mathf.Min(0, span.x), corner.y + Mathf.Min(0, span.y),
				Mathf.Abs(span.x) + frameSize.x, Mathf.Abs(span.y) + frameSize.y);
		}
		if (bounds.position != Bounds.position || bounds.size != Bounds.size)
		{
			Bounds = bounds;
			if (onBoundsChange != null) onBoundsChange(bounds);
		}
	}

	private float Fit(float max, float room)
	{
		if (frames.Count < 2) return max;
		float fit = Mathf.Max(0, room) / (frames.Count - 1);
		return Mathf.Abs(max) > fit ? Mathf.Sign(max) * fit : max;
	}

	/// <summary>
	/// Moves the dragged content to the slot nearest to anchoredPosition along the row; the other
	/// frames glide to their new slots.
	/// </summary>
	public void ReorderByPosition(GameObject content, Vector2 anchoredPosition)
	{
		int index = IndexOf(content);
		if (index < 0 || offset == Vector2.zero) return;
		Vector2 fromFirst = anchoredPosition - SlotPosition(0);
		float along = (fromFirst.x * offset.x + fromFirst.y * offset.y) / (offset.x * offset.x + offset.y * offset.y);
		int newIndex = Mathf.Clamp(Mathf.RoundToInt(along), 0, frames.Count - 1);
		if (newIndex == index) return;
		var frame = frames[index];
		frames.RemoveAt(index);
		frames.Insert(newIndex, frame);
		UpdatePositions(false);
	}

	public void ContentClick(GameObject content)
	{
		if (onClick != null) onClick(content);
	}

	/// <summary>A hovered or pressed frame is drawn over the others until the pointer leaves or lets go.</summary>
	public void ContentEnter(GameObject content)
	{
		BringToFront(content);
	}

	public void ContentDown(GameObject content)
	{
		BringToFront(content);
	}

	public void ContentExit(GameObject content)
	{
		RestoreDrawOrder();
	}

	public void ContentUp(GameObject content)
	{
		RestoreDrawOrder();
	}

	private void BringToFront(GameObject content)
	{
		int index = IndexOf(content);
		if (index >= 0) frames[index].transform.SetAsLastSibling();
	}

	private void RestoreDrawOrder()
	{
		foreach (var frame in frames)
		{
			frame.transform.SetAsLastSibling();
		}
	}
}
