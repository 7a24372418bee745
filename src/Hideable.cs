/*
 * Base for show/hide behaviour: subclasses supply _Show and _Hide to make the visual change, and
 * this class runs them, tracks Hidden and raises events. Every Show or Hide runs the transition
 * and fires onShow or onHide, but onChange fires only when Hidden actually flips. The overloads
 * fill in a missing time or ease from defaultTime and defaultEase. The coroutine helpers jump to
 * the opposite state, wait a frame and then animate, so each transition starts from a known look.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;

public abstract class Hideable : MonoBehaviour {
  /// <summary>
  /// Starts false, so an object counts as visible until something hides it.
  /// </summary>
  public virtual bool Hidden {get; protected set;}
  public bool hideOnStart;
  public event System.Action<float, LeanTweenType> onShow;
  public event System.Action<float, LeanTweenType> onHide;
  /// <summary>
  /// Receives the new Hidden value along with the time and ease.
  /// </summary>
  public event System.Action<bool,float,LeanTweenType> onChange;

  public float defaultTime = 0.4f;
  public LeanTweenType defaultEase = LeanTweenType.easeInOutQuart;


  protected virtual void Start() {
    // A zero time hides at once, before the first frame is drawn.
    if (hideOnStart) Hide(0);
  }

  public virtual void Show() {Show(defaultTime, defaultEase);}
  public virtual void Hide() {Hide(defaultTime, defaultEase);}
  public virtual void Show(float time) {Show(time,defaultEase);}
  public virtual void Hide(float time) {Hide(time,defaultEase);}

  protected abstract void _Show(float time, LeanTweenType ease);

  protected abstract void _Hide(float time, LeanTweenType ease);

  /// <summary>
  /// _Show runs even when the object is already visible, so a repeated call restarts the transition
  /// with the new time and ease.
  /// </summary>
  public virtual void Show(float time, LeanTweenType ease) {
    _Show(time, ease);
    if (Hidden) {
      Hidden = false;
      if (onChange != null) onChange(Hidden, time, ease);
    }
    if (onShow != null) onShow(time, ease);
  }

  public virtual void Hide(float time, LeanTweenType ease) {
    _Hide(time, ease);
    if (!Hidden) {
      Hidden = true;
      if (onChange != null) onChange(Hidden, time, ease);
    }
    if (onHide != null) onHide(time, ease);
  }

  public virtual void SetHidden(bool hidden, float time, LeanTweenType ease) {
    if (hidden) Hide(time, ease);
    else Show(time, ease);
  }

  public virtual void SetHidden(bool hidden) {
    SetHidden(hidden, defaultTime, defaultEase);
  }

  public virtual void SetVisible(bool visible, float time, LeanTweenType ease) {
    SetHidden(!visible, time, ease);
  }

  public virtual void SetVisible(bool visible) {
    SetHidden(!visible);
  }

  /// <summary>
  /// Decides from the tracked Hidden flag, not from what is on screen.
  /// </summary>
  public virtual void Toggle(float time, LeanTweenType ease) {
    SetHidden(!Hidden, time, ease);
  }

  public virtual void Toggle() {
    SetHidden(!Hidden, defaultTime, defaultEase);
  }

  public virtual void ShowAndHide() {
    // With the defaults the object stays up for ten times the fade time, 4 seconds when
    // defaultTime is 0.4.
    ShowAndHide(10 * defaultTime, defaultTime, defaultTime, defaultEase);
  }

  public virtual void ShowAndHide(float waitTime) {
    ShowAndHide(waitTime, defaultTime, defaultTime, defaultEase);
  }

  public virtual void ShowAndHide(float waitTime, float fadeTime) {
    ShowAndHide(waitTime, fadeTime, fadeTime, defaultEase);
  }

  public virtual void ShowAndHide(float waitTime, float fadeInTime, float fadeOutTime) {
    ShowAndHide(waitTime, fadeInTime, fadeOutTime, defaultEase);
  }

  /// <summary>
  /// Handle of the running show-and-hide sequence, kept so a later call can stop it.
  /// </summary>
  Coroutine showAndHide;

  public virtual void ShowAndHide(float waitTime, float fadeInTime, float fadeOutTime, LeanTweenType ease) {
    // A new call restarts the wait, so an earlier call's wait can't cut this display short.
    if (showAndHide != null) StopCoroutine(showAndHide);
    showAndHide = StartCoroutine(DoShowAndHide(waitTime, fadeInTime, fadeOutTime, ease));
  }

  protected virtual IEnumerator DoShowAndHide(float waitTime, float fadeInTime, float fadeOutTime, LeanTweenType ease) {
    // Jumps to hidden at once so the fade-in starts from the hidden look.
    Hide(0, LeanTweenType.linear);
    yield return null;  // delay a frame
    // Fades in over fadeInTime with defaultEase.
    Show(fadeInTime);
    // The realtime wait ignores Time.timeScale and covers the fade-in plus the hold. For example,
    // fadeInTime 0.4 and waitTime 4 give 4.4 seconds before the fade-out.
    yield return new WaitForSecondsRealtime(fadeInTime + waitTime);
    // Skips the fade-out if something else hid the object during the wait.
    if (!Hidden) Hide(fadeOutTime);
  }

  public virtual void AnimateShow() {AnimateShow(defaultTime, defaultEase);}
  public virtual void AnimateHide() {AnimateHide(defaultTime, defaultEase);}
  public virtual void AnimateShow(float time) {AnimateShow(time,defaultEase);}
  public virtual void AnimateHide(float time) {AnimateHide(time,defaultEase);}

  public virtual void AnimateShow(float time, LeanTweenType ease) {
    // Unlike ShowAndHide, an earlier call is not stopped; overlapping coroutines all run.
    StartCoroutine(DoAnimateShow(time, ease));
  }

  public virtual void AnimateHide(float time, LeanTweenType ease) {
    StartCoroutine(DoAnimateHide(time, ease));
  }

  protected virtual IEnumerator DoAnimateShow(float time, LeanTweenType ease) {
    Hide(0, LeanTweenType.linear);  // first hide in initial condition, linearly
    // Waiting a frame lets the instant hide take effect before the tween reads its start values.
    yield return null;  // delay a frame
    Show(time, ease);  // should start from default values
  }

  protected virtual IEnumerator DoAnimateHide(float time, LeanTweenType ease) {
    Show(0, LeanTweenType.linear);  // first show in initial condition, linearly
    yield return null;  // delay a frame
    Hide(time, ease);  // should start from default values
  }
}
