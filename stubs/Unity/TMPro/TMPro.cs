// Stand-in for TMPro (TextMesh Pro): text components hold their text; the input field holds what is typed and
// is focused while the EventSystem has it selected; the dropdown holds its value and options and raises
// onValueChanged when the value changes. Layout gives a
// rough size (10 x 20 units a character); there is no pointer, so no link is ever hit.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro {
	public abstract class TMP_Text : MaskableGraphic {
		public virtual string text { get; set; } = "";
		public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

		public Vector2 GetPreferredValues(float width, float height) { return GetPreferredValues(text, width, height); }
		public Vector2 GetPreferredValues(string text, float width, float height) {
			const float charWidth = 10f, lineHeight = 20f;
			float widest = 0f, lines = 0f;
			foreach (string line in (text ?? "").Split('\n')) {
				float w = line.Length * charWidth;
				widest = Math.Max(widest, Math.Min(w, width));
				lines += Math.Max(1f, (float)Math.Ceiling(w / Math.Max(width, charWidth)));
			}
			return new Vector2(widest, lines * lineHeight);
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TMP_TextInfo {
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
	}

	public struct TMP_LinkInfo {
		internal string id, linkText;
		public string GetLinkID() { return id; }
		public string GetLinkText() { return linkText; }
	}

	public static class TMP_TextUtilities {
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) { return -1; }
	}

	public class TMP_InputField : Selectable {
		public string text { get; set; } = "";
		public TMP_Text textComponent { get; set; }
		public Graphic placeholder { get; set; }
		public bool isFocused {
			get { return EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject; }
		}
		public void ActivateInputField() { Select(); }
	}

	public class TMP_Dropdown : Selectable {
		public class OptionData {
			public OptionData() { }
			public OptionData(string text) { this.text = text; }
			public string text { get; set; }
		}

		[Serializable] public class DropdownEvent : UnityEngine.Events.UnityEvent<int> { }

		public List<OptionData> options { get; set; } = new List<OptionData>();
		public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
		int current;

		public int value {
			get { return current; }
			set {
				if (current == value) return;
				current = value;
				onValueChanged.Invoke(value);
			}
		}
	}
}
