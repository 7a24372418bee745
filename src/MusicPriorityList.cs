/*
 * Each LateUpdate plays the first listed song that has any active, non-hidden Hideable, or
 * defaultSong if none qualifies. List order is the priority.
 */
using System.Collections.Generic;
using UnityEngine;

public class MusicPriorityList : MonoBehaviour {
    public List<SongOption> songs;
    public AudioClip defaultSong;

    /// <summary>
    /// For example, if every Hideable under songs[0] is hidden and one under songs[1] is showing,
    /// songs[1].song plays and the method returns before defaultSong.
    /// </summary>
    protected virtual void LateUpdate() {
        if (BgmManager.one != null) {
            for (int i = 0; i < songs.Count; i++) {
                foreach (var hideable in songs[i].ifShowing) {
                    if (hideable == null) {
                        Debug.LogError($"Null hidden under song {i}", gameObject);
                        // Disabling stops later frames, but the current scan continues past the
                        // bad entry.
                        enabled = false;
                        continue;
                    }
                    if (hideable.gameObject == null) {
                        Debug.LogError($"Null hidden.gameObject under song {i}", gameObject);
                        enabled = false;
                        continue;
                    }
                    if (!hideable.Hidden && hideable.gameObject.activeInHierarchy) {
                        BgmManager.one.Play(songs[i].song);
                        return;
                    }
                }
            }
            BgmManager.one.Play(defaultSong);
        }
    }

    [System.Serializable]
    public class SongOption {
        public AudioClip song;
        public List<Hideable> ifShowing;
    }
}
