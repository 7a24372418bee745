/*
 * Rejects every canvas raycast point, so this object never blocks pointer events.
 */
using UnityEngine;

public class IgnoreRaycast : MonoBehaviour, ICanvasRaycastFilter
{
	public bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
	{
        return false;
	}
}
