/*
 * Plays one clip on an AudioSource, optionally after a delay, and drops repeats. playedAt holds
 * the real time of the last play, and calls within minRepeatPeriod of it are skipped.
 */
using System.Collections;
using UnityEngine;

public class SoundEffect : MonoBehaviour {
    public AudioClip clip;
    public float volume = 1;
    public float delay;
    public float minRepeatPeriod;

    public AudioSource audioSource { get; set; }

    /// <summary>
    /// Starting at float.MinValue lets the first play pass the repeat check.
    /// </summary>
    float playedAt = float.MinValue;

    protected void Start() {
        if (audioSource == null) {
            audioSource = GetComponent<AudioSource>();
        }
    }

    public void PlaySound(float volumeScale = 1) {
        if (delay > 0) StartCoroutine(PlayAfterDelay(volumeScale));
        else PlaySoundImmediately(volumeScale);
    }

    IEnumerator PlayAfterDelay(float volumeScale = 1) {
        if (delay > 0) yield return new WaitForSeconds(delay);
        PlaySoundImmediately(volumeScale);
    }

    public void PlaySoundImmediately(float volumeScale = 1) {
        if (audioSource != null && clip != null &&
            Time.realtimeSinceStartup > playedAt + minRepeatPeriod) {
            // The final volume is volume times volumeScale; for example, 0.5 × 2 gives 1.0.
            audioSource.PlayOneShot(clip, volume*volumeScale);
            playedAt = Time.realtimeSinceStartup;
        }
    }
}
