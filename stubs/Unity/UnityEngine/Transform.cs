// Stand-in for UnityEngine.Transform and RectTransform (Unity engine): the parent/children tree and the stored
// local position, scale and rotation; a RectTransform keeps its size and derives rect from it. Nothing is drawn.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class Transform : Component, IEnumerable {
		internal Transform parentT;
		internal List<Transform> children = new List<Transform>();

		public Vector3 localPosition;
		public Vector3 localScale = Vector3.one;
		public Vector3 localEulerAngles;

		public Transform parent { get { return parentT; } }
		public int childCount { get { return children.Count; } }
		public Transform GetChild(int index) { return children[index]; }

		public void SetParent(Transform p) { SetParent(p, true); }
		public void SetParent(Transform p, bool worldPositionStays) {
			if (ReferenceEquals(p, parentT)) return;
			bool was = go.activeInHierarchy;
			Vector3 world = position;
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
			if (worldPositionStays) position = world;
			bool now = go.activeInHierarchy;
			if (!was && now) StandInHost.Activated(go);
			else if (was && !now) StandInHost.Deactivated(go);
		}

		internal void SetParentQuiet(Transform p) {
			if (parentT != null) parentT.children.Remove(this);
			parentT = p;
			if (p != null) p.children.Add(this);
		}

		/// <summary>
		/// World position is only the parent's position plus localPosition; Unity also applies the
		/// parent's rotation and scale.
		/// </summary>
		public Vector3 position {
			get { return parentT == null ? localPosition : parentT.position + localPosition; }
			set { localPosition = parentT == null ? value : value - parentT.position; }
		}
		public Vector3 lossyScale {
			get { return parentT == null ? localScale : Vector3.Scale(parentT.lossyScale, localScale); }
		}

		public void SetSiblingIndex(int index) {
			if (parentT == null) return;
			parentT.children.Remove(this);
			parentT.children.Insert(Mathf.Clamp(index, 0, parentT.children.Count), this);
		}
		public void SetAsFirstSibling() { SetSiblingIndex(0); }
		public void SetAsLastSibling() { SetSiblingIndex(int.MaxValue); }

		public IEnumerator GetEnumerator() { return new List<Transform>(children).GetEnumerator(); }
	}

	public sealed class RectTransform : Transform {
		public enum Axis { Horizontal, Vertical }

		public Vector2 sizeDelta;
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		public Vector2 anchoredPosition {
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}
		/// <summary>
		/// rect comes from sizeDelta and pivot alone; Unity also takes the anchors and the parent's
		/// size into account.
		/// </summary>
		public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }

		public void SetSizeWithCurrentAnchors(Axis axis, float size) {
			if (axis == Axis.Horizontal) sizeDelta.x = size; else sizeDelta.y = size;
		}
	}
}
