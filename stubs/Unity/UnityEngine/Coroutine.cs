// Stand-in for UnityEngine.Coroutine, WaitForSeconds and WaitForSecondsRealtime (Unity engine): a coroutine
// resumes the frame after yield null, after the scaled or real wait, when a yielded WWW is done, or when a
// yielded IEnumerator or Coroutine has finished.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction {
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public class CustomYieldInstruction : IEnumerator {
		public virtual bool keepWaiting { get { return false; } }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public virtual void Reset() { }
	}

	public class WaitForSecondsRealtime : CustomYieldInstruction {
		internal readonly float time;
		public WaitForSecondsRealtime(float time) { this.time = time; }
	}

	public sealed class Coroutine : YieldInstruction {
		internal readonly MonoBehaviour owner;
		readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		object waitFor;
		float resumeAt;
		int steppedFrame;
		internal bool done;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine) {
			this.owner = owner;
			stack.Push(routine);
		}

		internal bool Holds(IEnumerator routine) { return stack.Contains(routine); }

		internal bool Ready() {
			if (Time.frameCount == steppedFrame) return false;
			switch (waitFor) {
				case WaitForSeconds _: return Time.time >= resumeAt;
				case WaitForSecondsRealtime _: return Time.realtimeSinceStartup >= resumeAt;
				case CustomYieldInstruction c: return !c.keepWaiting;
				case Coroutine c: return c.done;
				default: return true;
			}
		}

		// Runs the innermost routine to its next yield; a yielded IEnumerator runs nested at once.
		internal void Step() {
			waitFor = null;
			steppedFrame = Time.frameCount;
			while (!done && stack.Count > 0) {
				IEnumerator top = stack.Peek();
				bool more;
				try { more = top.MoveNext(); }
				catch (System.Exception e) { Debug.LogException(e, owner); done = true; return; }
				if (!more) { stack.Pop(); continue; }
				object y = top.Current;
				if (y is IEnumerator nested && !(y is CustomYieldInstruction)) { stack.Push(nested); continue; }
				waitFor = y;
				if (y is WaitForSeconds w) resumeAt = Time.time + w.seconds;
				else if (y is WaitForSecondsRealtime r) resumeAt = Time.realtimeSinceStartup + r.time;
				return;
			}
			done = true;
		}
	}
}
