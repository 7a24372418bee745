using UnityEngine;

/// <summary>
/// Keeps this rect matching spread.Bounds and tweens each change over resizeTime seconds.
/// </summary>
public class SpreadSize : MonoBehaviour
{
	public Spread spread;
    public float resizeTime;

    private RectTransform rectTransform;

    private void Start()
    {
		rectTransform = GetComponent<RectTransform>();
		// Both anchors sit at the parent's bottom-left, so anchoredPosition and sizeDelta equal
		// the position and size of Bounds.
		rectTransform.anchorMin = Vector2.zero;
		rectTransform.anchorMax = Vector2.zero;

		spread.onBoundsChange += Resize;
		// Snapping first means the opening tween does not start from the size placed in the
		// editor.
		ResizeInstant(spread.Bounds);
		Resize(spread.Bounds);
	}

	public void Resize(Rect newBounds)
	{
		if (resizeTime <= 0)
		{
			ResizeInstant(newBounds);
			return;
		}
		if (newBounds.width < 2E-05f) // avoid divide by zero
			newBounds.width = 2E-05f;
		if (newBounds.height < 2E-05f) // avoid divide by zero
			newBounds.height = 2E-05f;

		// Stops a running tween so it does not fight the new target.
		LeanTween.cancel(gameObject);
		LeanTween.move(rectTransform, newBounds.position, resizeTime);
		LeanTween.size(rectTransform, newBounds.size, resizeTime);
	}

	public void ResizeInstant(Rect newBounds)
	{
		if (newBounds.width < 2E-05f) // avoid divide by zero
			newBounds.width = 2E-05f;
		if (newBounds.height < 2E-05f) // avoid divide by zero
			newBounds.height = 2E-05f;

		rectTransform.anchoredPosition = newBounds.position;
		rectTransform.sizeDelta = newBounds.size;
	}

	private void OnDestroy()
	{
		// Unsubscribing stops the spread from calling into a destroyed component.
		if (spread != null) spread.onBoundsChange -= Resize;
	}
}
