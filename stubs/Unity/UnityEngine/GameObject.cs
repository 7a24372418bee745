// Stand-in for UnityEngine.GameObject (Unity engine): holds components, an active flag and a Transform in the
// tree; AddComponent runs the constructor then Awake/OnEnable when active; GetComponent* honour subclasses.
using System;
using System.Collections.Generic;

namespace UnityEngine {
	public sealed class GameObject : Object {
		internal readonly List<Component> components = new List<Component>();
		internal bool activeFlag = true;

		public GameObject() : this("New Game Object") { }
		/// <summary>
		/// Unity gives a new GameObject a plain Transform, but this stub attaches a RectTransform.
		/// </summary>
		public GameObject(string name) : this(name, typeof(RectTransform), true) { }
		internal GameObject(string name, Type transformType, bool register) {
			this.name = name;
			Attach((Component)Activator.CreateInstance(transformType, true));
			if (register) StandInHost.Register(this);
		}

		internal Component Attach(Component c) {
			c.go = this;
			components.Add(c);
			return c;
		}

		public Transform transform { get { return (Transform)components[0]; } }
		public bool activeSelf { get { return activeFlag; } }
		public bool activeInHierarchy {
			get {
				if (!activeFlag) return false;
				Transform p = transform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value) {
			if (value == activeFlag) return;
			bool was = activeInHierarchy;
			activeFlag = value;
			if (!was && activeInHierarchy) StandInHost.Activated(this);
			else if (was && !value) StandInHost.Deactivated(this);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType) {
			foreach (RequireComponent r in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.m_Type0) == null) AddComponent(r.m_Type0);
			var c = Attach((Component)Activator.CreateInstance(componentType, true));
			FillSerialized(c);
			if (activeInHierarchy) StandInHost.Wake(c);
			return c;
		}

		public Component GetComponent(Type type) {
			foreach (var c in components) if (type.IsInstanceOfType(c) && !c.destroyed) return c;
			return null;
		}

		public T GetComponent<T>() {
			foreach (var c in components) if (c is T t && !c.destroyed) return t;
			return default(T);
		}

		public T[] GetComponents<T>() {
			var list = new List<T>();
			foreach (var c in components) if (c is T t && !c.destroyed) list.Add(t);
			return list.ToArray();
		}

		public T GetComponentInParent<T>() {
			// Unity's GetComponentInParent<T>() skips inactive objects, but this stub also
			// searches inactive ones.
			for (Transform t = transform; t != null; t = t.parent) {
				T found = t.gameObject.GetComponent<T>();
				if (found != null) return found;
			}
			return default(T);
		}

		// Active objects only, as Unity's GetComponentsInChildren<T>() does.
		public T[] GetComponentsInChildren<T>() {
			var list = new List<T>();
			Collect(this, list);
			return list.ToArray();
		}

		static void Collect<T>(GameObject go, List<T> list) {
			if (!go.activeInHierarchy) return;
			list.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform) Collect(child.gameObject, list);
		}
	}
}
