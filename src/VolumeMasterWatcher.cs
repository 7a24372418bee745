/*
 * Sets the global AudioListener volume to a float preference times scale.
 */
using UnityEngine;

public class VolumeMasterWatcher : PrefWatcher<float> {
  public float scale = 1;
  
  protected override void Set(float newValue) {
    AudioListener.volume = newValue * scale;
  }
}
