// Stand-in for UnityEngine.Object (Unity engine): the root of engine objects, with Unity's == null after
// Destroy, Destroy/DestroyImmediate and Instantiate (cloning a GameObject tree with its components' fields).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
	public class Object {
		internal bool destroyed;
		string objName;

		public virtual string name { get { return objName; } set { objName = value; } }

		static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object x, Object y) {
			bool xn = IsNull(x), yn = IsNull(y);
			if (xn || yn) return xn && yn;
			return ReferenceEquals(x, y);
		}
		public static bool operator !=(Object x, Object y) { return !(x == y); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && IsNull(this); }
		public override int GetHashCode() { return base.GetHashCode(); }
		/// <summary>
		/// ToString gives only the name here, unlike Unity, which adds the object's type in
		/// parentheses after it.
		/// </summary>
		public override string ToString() { return name; }

		/// <summary>Destroyed at the end of the frame, as Unity does.</summary>
		public static void Destroy(Object obj) { StandInHost.QueueDestroy(obj); }
		public static void DestroyImmediate(Object obj) { StandInHost.DestroyNow(obj); }

		public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object {
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original is GameObject g ? g : original is Component c ? c.gameObject : null;
			if (srcGo == null) {
				var copy = (T)Activator.CreateInstance(original.GetType(), true);
				CopyFields(original, copy, null, original.GetType());
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CloneTree(srcGo, map);
			foreach (var pair in map) {
				if (pair.Key is Component sc) {
					CopyFields(sc, pair.Value, map, sc.GetType());
					FillSerialized((Component)pair.Value);
				}
			}
			clone.name = srcGo.name + "(Clone)";
			clone.transform.SetParent(parent, worldPositionStays);
			StandInHost.Activated(clone);
			return (T)map[original];
		}

		// Builds the GameObjects and components of the copy (components made with their constructors run).
		static GameObject CloneTree(GameObject src, Dictionary<object, object> map) {
			var go = new GameObject(src.name, src.transform.GetType(), true);
			go.activeFlag = src.activeFlag;
			map[src] = go;
			map[src.transform] = go.transform;
			foreach (var comp in src.components) {
				if (comp is Transform) continue;
				map[comp] = go.Attach(Activator.CreateInstance(comp.GetType(), true) as Component);
			}
			foreach (Transform child in src.transform) {
				GameObject cgo = CloneTree(child.gameObject, map);
				cgo.transform.SetParent(go.transform, false);
			}
			return go;
		}

		// A value Unity's serializer never leaves null: a nested serializable class, a string, a list or array.
		internal static object EmptyOf(Type t, Type owner) {
			if (t == typeof(string)) return "";
			if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(t);
			if (t == owner || t.IsAbstract || t.IsInterface || t.IsValueType || typeof(Object).IsAssignableFrom(t)) return null;
			if (!t.IsDefined(typeof(SerializableAttribute), false) || (t.Namespace ?? "").StartsWith("System")) return null;
			return Create(t);
		}

		internal static object Create(Type t) {
			return t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
		}

		// Whether Unity's serializer keeps a field of this type (it leaves out dictionaries, delegates, interfaces
		// and classes not marked [Serializable]).
		internal static bool UnitySerializable(Type t) {
			if (t.IsArray) return UnitySerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return UnitySerializable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly) return true;
			return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System") && !t.IsInterface;
		}

		// As Unity's serializer does for a new component: serialized fields left null get an empty value.
		internal static void FillSerialized(Component c) {
			for (Type t = c.GetType(); t != null && t.Assembly != typeof(Object).Assembly; t = t.BaseType)
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (!f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField))) && UnitySerializable(f.FieldType) && f.GetValue(c) == null)
						f.SetValue(c, EmptyOf(f.FieldType, t));
		}

		static readonly HashSet<Type> engineBases = new HashSet<Type> { typeof(Object), typeof(Component), typeof(Behaviour), typeof(MonoBehaviour) };

		// Copies what Unity would serialize: for project types the public and [SerializeField] fields, for the
		// stand-in's own types every field they hold. References into the cloned tree point to the clones.
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map, Type type) {
			for (Type t = type; t != null && !engineBases.Contains(t); t = t.BaseType) {
				bool own = t.Assembly == typeof(Object).Assembly;
				foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsInitOnly && !own) continue;
					if (t == typeof(Transform) && (f.Name == "parentT" || f.Name == "children")) continue;
					if (!own && (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || !UnitySerializable(f.FieldType)) || f.IsNotSerialized) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map));
				}
			}
			if (src is Behaviour b) ((Behaviour)dst).enabled = b.enabled;
		}

		static object CopyValue(object v, Dictionary<object, object> map) {
			if (v == null || v is string || v.GetType().IsPrimitive || v.GetType().IsEnum || v is Delegate) return v;
			if (v is Object o) return map != null && map.TryGetValue(o, out var m) ? m : o;
			if (v is Events.UnityEventBase) return Activator.CreateInstance(v.GetType());
			Type t = v.GetType();
			if (v is Array a) {
				var na = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map), i);
				return na;
			}
			if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var nl = (IList)Activator.CreateInstance(t);
				foreach (var e in list) nl.Add(CopyValue(e, map));
				return nl;
			}
			if (t.IsDefined(typeof(SerializableAttribute)) && !t.IsValueType && t.GetConstructor(Type.EmptyTypes) != null) {
				object n = Activator.CreateInstance(t);
				CopyFields(v, n, map, t);
				return n;
			}
			// A [Serializable] class with no public parameterless constructor reaches this return,
			// so the clone shares the source's object, unlike Unity, whose serializer gives the
			// clone its own copy.
			return v;
		}
	}
}
