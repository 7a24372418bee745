/*
 * Tells single clicks from double clicks: a second click within interval seconds fires
 * onDoubleClick, otherwise Update fires onSingleClick once interval seconds have passed since the
 * first click.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class DoubleClickEvent : MonoBehaviour, IPointerClickHandler
{
	public float interval = 0.5f;
	private float lastTime = -999;
	public Button.ButtonClickedEvent onDoubleClick;
	public Button.ButtonClickedEvent onSingleClick;

	private void Update()
	{
		if (lastTime > 0 && lastTime + interval < Time.realtimeSinceStartup)
		{
			onSingleClick.Invoke();
			// Setting lastTime to -interval keeps both the Update check and the double-click test
			// false until a new first click arrives.
			lastTime = -interval;
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (lastTime + interval >= Time.realtimeSinceStartup)
		{
			onDoubleClick.Invoke();
			lastTime = -interval;
		}
		else
		{
			lastTime = Time.realtimeSinceStartup;
		}
	}
}
