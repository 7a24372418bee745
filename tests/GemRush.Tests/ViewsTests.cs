using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

// The game and menu views: the Spread row under the Scrying Pool.
[Collection("Engine")]
public class ViewsTests {
	static Spread NewSpread(params string[] labels) {
		StandInHost.Reset();
		var spread = new GameObject("Spread").AddComponent<Spread>();
		spread.GetComponent<RectTransform>().sizeDelta = new Vector2(400, 100);
		var template = new GameObject("Frame");
		template.SetActive(false);
		template.GetComponent<RectTransform>().sizeDelta = new Vector2(80, 80);
		var frame = template.AddComponent<SpreadFrame>();
		frame.dragType = SpreadFrame.DragType.DragToOrder;
		frame.moveDuration = 0.2f;
		spread.frameTemplate = template.GetComponent<RectTransform>();
		spread.maxOffset = new Vector2(100, 0);
		spread.AddRange(labels.Select(label => {
			var text = new GameObject(label).AddComponent<TextMeshProUGUI>();
			text.text = label;
			return text.gameObject;
		}));
		StandInHost.Frame();
		return spread;
	}

	static string Order(Spread spread) {
		return string.Concat(spread.Contents<TextMeshProUGUI>().Select(t => t.text));
	}

	[Fact]
	public void DraggingATileAlongTheRowReordersTheSpread() {
		var spread = NewSpread("A", "B", "C");
		var frame = spread[0].GetComponentInParent<SpreadFrame>();
		var drag = new PointerEventData(null) { button = PointerEventData.InputButton.Left, position = frame.transform.position };
		frame.OnBeginDrag(drag);
		// Past B's slot, short of C's: A goes between them.
		drag.position += new Vector2(120, 0);
		frame.OnDrag(drag);
		Assert.Equal("BAC", Order(spread));
		frame.OnEndDrag(drag);
		StandInHost.RunUntil(() => false, 0.5f);
		// Dropped, A glides to the slot after B's.
		float fromB = frame.transform.position.x - spread[0].transform.parent.position.x;
		Assert.Equal(100f, fromB, 3);
	}
}
