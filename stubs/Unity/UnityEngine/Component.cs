// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): components of a GameObject;
// a MonoBehaviour gets its messages (Awake, Start, Update...) from StandInHost and runs coroutines there.
using System.Collections;

namespace UnityEngine {
	public class Component : Object {
		internal GameObject go;

		public GameObject gameObject { get { return go; } }
		public Transform transform { get { return go.transform; } }
		public override string name { get { return go.name; } set { go.name = value; } }

		public T GetComponent<T>() { return go.GetComponent<T>(); }
		public T[] GetComponents<T>() { return go.GetComponents<T>(); }
		public T GetComponentInParent<T>() { return go.GetComponentInParent<T>(); }
		public T[] GetComponentsInChildren<T>() { return go.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component {
		/// <summary>
		/// Setting enabled here only stores the flag and sends no OnEnable or OnDisable, unlike
		/// Unity, which sends them when the value changes.
		/// </summary>
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour {
		internal bool awoken, started;

		public Coroutine StartCoroutine(IEnumerator routine) { return StandInHost.StartCoroutine(this, routine); }
		public void StopCoroutine(Coroutine routine) { StandInHost.StopCoroutine(routine); }
		public void StopCoroutine(IEnumerator routine) { StandInHost.StopCoroutine(this, routine); }
		public void StopAllCoroutines() { StandInHost.StopAllCoroutines(this); }
	}

	[System.AttributeUsage(System.AttributeTargets.Field)]
	public sealed class SerializeField : System.Attribute { }
}
