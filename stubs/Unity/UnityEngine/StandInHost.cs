// The host's entry point of the Unity stand-in (not part of Unity's API): runs frames the way Unity's player
// loop does (Awake/OnEnable when active, OnDisable when deactivated, Start before the first Update, coroutines,
// Update, LateUpdate, deferred Destroy with OnDisable and OnDestroy), advances Time, and lets a host or test set
// the input of a frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;

namespace UnityEngine {
	public static class StandInHost {
		static readonly List<GameObject> objects = new List<GameObject>();
		static readonly List<Object> toDestroy = new List<Object>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
		internal static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
		internal static int pendingRequests;

		/// <summary>Keys reported by Input.GetKeyDown during the next frame only.</summary>
		public static void PressKey(KeyCode key) { keysDown.Add(key); }
		/// <summary>Sets the value Input.GetAxis reports until it is set again.</summary>
		public static void SetAxis(string axisName, float value) { axes[axisName] = value; }

		/// <summary>Runs one frame: Time advances by deltaTime, then Start of new components, Update, coroutines,
		/// tweens, the push token for new subscribers, LateUpdate, and last the deferred destroys.</summary>
		public static void Frame(float deltaTime = 0.02f) {
			Time.Advance(deltaTime);
			var behaviours = ActiveBehaviours();
			foreach (var mb in behaviours) {
				if (!mb.started && mb.awoken && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy) {
					mb.started = true;
					Send(mb, "Start");
				}
			}
			foreach (var mb in behaviours) if (Live(mb)) Send(mb, "Update");
			foreach (var co in coroutines.ToArray()) if (!co.done && co.Ready()) co.Step();
			LeanTween.Tick(Time.deltaTime);
			Firebase.Messaging.FirebaseMessaging.DeliverTokens();
			coroutines.RemoveAll(c => c.done);
			foreach (var mb in behaviours) if (Live(mb)) Send(mb, "LateUpdate");
			keysDown.Clear();
			while (toDestroy.Count > 0) {
				var obj = toDestroy[0];
				toDestroy.RemoveAt(0);
				DestroyNow(obj);
			}
		}

		/// <summary>Runs frames until done() or until maxSeconds of game time have passed; while a WWW request
		/// is out, each frame also waits its deltaTime in real time so the request can finish (else 1 ms, so that
		/// work on other threads can go on).</summary>
		public static bool RunUntil(Func<bool> done, float maxSeconds = 10f) {
			float end = Time.unscaledTime + maxSeconds;
			while (!done() && Time.unscaledTime < end) {
				Frame();
				Thread.Sleep(pendingRequests > 0 ? 20 : 1);
			}
			return done();
		}

		/// <summary>Destroys every object (OnDestroy runs); resets time, input (and Rewired's maps), coroutines,
		/// tweens and push subscriptions; PlayerPrefs are read from their file again at their next use, as in a new run.</summary>
		public static void Reset() {
			foreach (var go in objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
			objects.Clear();
			toDestroy.Clear();
			coroutines.Clear();
			keysDown.Clear();
			axes.Clear();
			Time.ResetClock();
			PlayerPrefs.Unload();
			LeanTween.Clear();
			Firebase.Messaging.FirebaseMessaging.Clear();
			Rewired.ReInput.Clear();
		}

		/// <summary>What Unity does when the player quits: OnApplicationQuit to every live MonoBehaviour, then
		/// PlayerPrefs are written.</summary>
		public static void Quit() {
			foreach (var mb in ActiveBehaviours()) Send(mb, "OnApplicationQuit");
			PlayerPrefs.Save();
		}

		internal static void Register(GameObject go) { objects.Add(go); }

		static bool Live(MonoBehaviour mb) {
			return mb.started && !mb.destroyed && mb.enabled && mb.gameObject.activeInHierarchy;
		}

		static List<MonoBehaviour> ActiveBehaviours() {
			var list = new List<MonoBehaviour>();
			foreach (var go in objects.ToArray()) {
				if (go.destroyed || !go.activeInHierarchy) continue;
				foreach (var c in go.components) if (c is MonoBehaviour mb) list.Add(mb);
			}
			return list;
		}

		// Unity messages are found by name on the class or its bases, private or public.
		internal static void Send(MonoBehaviour mb, string message) {
			Type type = mb.GetType();
			if (!messages.TryGetValue((type, message), out var m)) {
				for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				messages[(type, message)] = m;
			}
			if (m == null) return;
			try { m.Invoke(mb, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e, mb); }
		}

		// Awake (once) and OnEnable for a component whose GameObject is active in the hierarchy.
		internal static void Wake(Component c) {
			if (!(c is MonoBehaviour mb) || mb.destroyed) return;
			if (!mb.awoken) { mb.awoken = true; Send(mb, "Awake"); }
			if (mb.enabled && !mb.destroyed && mb.gameObject.activeInHierarchy) Send(mb, "OnEnable");
		}

		// A GameObject became active in the hierarchy: wake it and its active children.
		internal static void Activated(GameObject go) {
			if (!go.activeInHierarchy) return;
			foreach (var c in go.components.ToArray()) Wake(c);
			foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Activated(child.gameObject);
		}

		// A GameObject left the hierarchy's active part: its coroutines stop and its behaviours get OnDisable, as in
		// Unity.
		internal static void Deactivated(GameObject go) {
			foreach (var c in go.components.ToArray()) if (c is MonoBehaviour mb) { StopAllCoroutines(mb); Disable(mb); }
			foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Deactivated(child.gameObject);
		}

		static void Disable(MonoBehaviour mb) {
			if (mb.awoken && mb.enabled && !mb.destroyed) Send(mb, "OnDisable");
		}

		internal static void QueueDestroy(Object obj) {
			if (!ReferenceEquals(obj, null) && !toDestroy.Contains(obj)) toDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj) {
			if (ReferenceEquals(obj, null) || obj.destroyed) return;
			if (obj is GameObject go) {
				foreach (Transform child in go.transform) DestroyNow(child.gameObject);
				foreach (var c in go.components.ToArray()) DestroyComponent(c);
				go.destroyed = true;
				go.transform.SetParentQuiet(null);
				objects.Remove(go);
			}
			else if (obj is Transform t) DestroyNow(t.gameObject);
			else if (obj is Component c) { DestroyComponent(c); c.go.components.Remove(c); }
			else obj.destroyed = true;
		}

		static void DestroyComponent(Component c) {
			if (c is MonoBehaviour mb) {
				StopAllCoroutines(mb);
				if (mb.gameObject.activeInHierarchy) Disable(mb);
				if (mb.awoken) Send(mb, "OnDestroy");
			}
			c.destroyed = true;
		}

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine) {
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!owner.gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!", owner);
				return null;
			}
			var co = new Coroutine(owner, routine);
			coroutines.Add(co);
			co.Step();
			return co;
		}

		internal static void StopCoroutine(Coroutine co) { if (co != null) co.done = true; }
		internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine) {
			foreach (var co in coroutines) if (co.owner == owner && co.Holds(routine)) co.done = true;
		}
		internal static void StopAllCoroutines(MonoBehaviour owner) {
			foreach (var co in coroutines) if (co.owner == owner) co.done = true;
		}
	}
}
