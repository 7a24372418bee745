/*
 * Keeps an AudioSource's volume at a float preference times scale.
 */
using UnityEngine;

public class VolumeChannelWatcher : PrefWatcher<float> {
  public AudioSource channel;
  public float scale = 1;

  protected override void Set(float newValue) {
    channel.volume = newValue * scale;
  }
}
