/*
 * At Awake, registers each SoundEffect among its children by GameObject name and points each one
 * at a single shared AudioSource. Callers then play effects by name through the static instance.
 */
using System.Collections.Generic;
using UnityEngine;

public class SfxManager : MonoBehaviour {
    public static SfxManager one;

    public AudioSource audioSource;
    public bool verbose;
    public SoundEffect buttonClick;
    public Dictionary<string, SoundEffect> effects = new Dictionary<string, SoundEffect>();

    /// <summary>
    /// Set in the constructor, so the most recently constructed manager becomes the static instance
    /// before its Awake runs.
    /// </summary>
    public SfxManager() {
        // Keep the latest instantiated sfx manager as the static one
        one = this;
    }

    protected void Awake() {
        if (audioSource == null) {
            audioSource = GetComponent<AudioSource>();
        }
        foreach (var effect in GetComponentsInChildren<SoundEffect>()) {
            // When names clash, the first effect found keeps the slot. Every effect, registered or
            // not, still gets the shared AudioSource.
            if (!effects.ContainsKey(effect.gameObject.name)) {
                effects[effect.gameObject.name] = effect;
            } else if (verbose) {
                Debug.Log("Not registering sound effect due to name conflict: "+effect.gameObject.name,
                    effect.gameObject);
            }
            effect.audioSource = audioSource;
        }
        if (verbose) {
            Debug.Log($"Registered {effects.Count} sound effects", gameObject);
        }
    }

    /// <summary>
    /// An unregistered name does nothing.
    /// </summary>
    public void PlaySound(string name) {
        if (effects.TryGetValue(name, out var soundEffect)) {
            soundEffect.PlaySound();
        }
    }
}
