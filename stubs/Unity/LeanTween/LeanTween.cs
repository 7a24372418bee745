// Stand-in for LeanTween (tweening library): a small working replacement. Each call returns an LTDescr with a
// unique id; StandInHost.Frame moves the value along its ease in game time until it reaches the end value,
// then calls onComplete. cancel of any id or object is harmless.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// This stub knows only these four ease types, whereas LeanTween's own LeanTweenType also has many
/// others, such as easeOutQuad; LTDescr.Eased turns every type other than easeInCubic and
/// easeInOutQuart into linear.
/// </summary>
public enum LeanTweenType { notUsed, linear, easeInCubic, easeInOutQuart }

public class LTDescr {
	internal GameObject target;
	internal float time, delay, elapsed;
	internal LeanTweenType ease = LeanTweenType.linear;
	internal Func<Action<float>> begin;
	internal Action<float> apply;
	internal Action onComplete;

	public int uniqueId { get; internal set; }
	public LTDescr setEase(LeanTweenType easeType) { ease = easeType; return this; }
	public LTDescr setDelay(float delay) { this.delay = delay; return this; }
	public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }

	internal float Eased(float t) {
		switch (ease) {
			case LeanTweenType.easeInCubic: return t * t * t;
			case LeanTweenType.easeInOutQuart: return t < 0.5f ? 8f * t * t * t * t : 1f - 8f * (float)Math.Pow(1f - t, 4);
			default: return t;
		}
	}
}

public class LeanTween : MonoBehaviour {
	static readonly List<LTDescr> tweens = new List<LTDescr>();
	static int lastId;

	internal static void Clear() { tweens.Clear(); }

	internal static void Tick(float dt) {
		foreach (var d in tweens.ToArray()) {
			if (d.target == null) { tweens.Remove(d); continue; }
			d.elapsed += dt;
			if (d.elapsed < d.delay) continue;
			if (d.apply == null) d.apply = d.begin();
			float t = d.time <= 0f ? 1f : Mathf.Clamp01((d.elapsed - d.delay) / d.time);
			d.apply(d.Eased(t));
			if (t >= 1f) {
				tweens.Remove(d);
				d.onComplete?.Invoke();
			}
		}
	}

	// begin captures the start value when the tween starts and returns how to set the value at eased t.
	static LTDescr Add(GameObject target, float time, Func<Action<float>> begin) {
		var d = new LTDescr { target = target, time = time, begin = begin, uniqueId = ++lastId };
		tweens.Add(d);
		return d;
	}

	static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return a + (b - a) * t; }
	static Color Lerp(Color a, Color b, float t) { return a + (b + a * -1f) * t; }

	public static void cancel(int uniqueId) { tweens.RemoveAll(d => d.uniqueId == uniqueId); }
	public static void cancel(GameObject gameObject) { tweens.RemoveAll(d => ReferenceEquals(d.target, gameObject)); }
	public static bool isTweening(GameObject gameObject = null) {
		return tweens.Exists(d => gameObject == null || ReferenceEquals(d.target, gameObject));
	}

	public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) {
		Transform tr = gameObject.transform;
		return Add(gameObject, time, () => { Vector3 from = tr.localPosition; return t => tr.localPosition = Lerp(from, to, t); });
	}
	public static LTDescr moveLocalY(GameObject gameObject, float to, float time) {
		Transform tr = gameObject.transform;
		return Add(gameObject, time, () => {
			float from = tr.localPosition.y;
			return t => tr.localPosition = new Vector3(tr.localPosition.x, from + (to - from) * t, tr.localPosition.z);
		});
	}
	public static LTDescr move(RectTransform rectTrans, Vector3 to, float time) {
		return Add(rectTrans.gameObject, time, () => { Vector3 from = rectTrans.anchoredPosition; return t => rectTrans.anchoredPosition = Lerp(from, to, t); });
	}
	public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) {
		return Add(rectTrans.gameObject, time, () => { Vector3 from = rectTrans.localScale; return t => rectTrans.localScale = Lerp(from, to, t); });
	}
	public static LTDescr scaleX(GameObject gameObject, float to, float time) {
		Transform tr = gameObject.transform;
		return Add(gameObject, time, () => {
			float from = tr.localScale.x;
			return t => tr.localScale = new Vector3(from + (to - from) * t, tr.localScale.y, tr.localScale.z);
		});
	}
	public static LTDescr size(RectTransform rectTrans, Vector2 to, float time) {
		return Add(rectTrans.gameObject, time, () => { Vector3 from = rectTrans.sizeDelta; return t => rectTrans.sizeDelta = Lerp(from, to, t); });
	}
	public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time) {
		return Add(canvasGroup.gameObject, time, () => { float from = canvasGroup.alpha; return t => canvasGroup.alpha = from + (to - from) * t; });
	}
	public static LTDescr color(RectTransform rectTrans, Color to, float time) {
		Graphic g = rectTrans.GetComponent<Graphic>();
		return Add(rectTrans.gameObject, time, () => {
			Color from = g != null ? g.color : to;
			return t => { if (g != null) g.color = Lerp(from, to, t); };
		});
	}
	public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time) {
		return Add(gameObject, time, () => t => callOnUpdate(Lerp(from, to, t)));
	}
}
