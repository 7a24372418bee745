/*
 * Plays the configured song through the shared BgmManager when a Hideable shows or hides, as the
 * mode selects. Start falls back to a Hideable on the same object and subscribes Go to one event.
 */
using UnityEngine;

public class MusicOnShow : MonoBehaviour {
    public Hideable hideable;
    public AudioClip song;
    public Mode mode = Mode.OnShow;
    public enum Mode {
        Off,
        OnShow,
        OnHide
    }

    protected void Start() {
        if (hideable == null) {
            hideable = GetComponent<Hideable>();
        }
        // Off returns before the null check, so an Off component without a Hideable logs no error.
        switch (mode) {
            case Mode.Off: return;
        }
        if (hideable == null) {
            Debug.LogError("Couldn't find a hideable", gameObject);
            return;
        }
        switch (mode) {
            case Mode.OnShow: hideable.onShow += Go; break;
            case Mode.OnHide: hideable.onHide += Go; break;
            default: Debug.LogError("Unrecognized MusicOnShow mode: "+mode, gameObject); break;
        }
    }

    /// <summary>
    /// Fits the show/hide event signature; time and ease are ignored.
    /// </summary>
    protected void Go(float time, LeanTweenType ease) {
        Go();
    }

    public void Go() {
        if (BgmManager.one == null) Debug.LogError("No BgmManager", gameObject);
        else BgmManager.one.Play(song);
    }
}
