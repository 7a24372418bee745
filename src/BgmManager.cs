using UnityEngine;

/// <summary>
/// Plays the background music on the AudioSource of this object, which should loop. Playing the
/// clip already set changes nothing, so callers may ask for their song every frame.
/// </summary>
public class BgmManager : MonoBehaviour {
  public static BgmManager one;
  protected AudioSource source;

  public BgmManager() {
    one = this;
  }

  protected virtual void Awake() {
    source = GetComponent<AudioSource>();
  }

  public void Play(AudioClip song) {
    if (source.clip == song) return;
    source.clip = song;
    source.Play();
  }
}
