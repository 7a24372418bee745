/*
 * Persists achievement progress as integers in PlayerPrefs, one key per profile name and
 * achievement code. Linking must happen before loading, because loading and resetting walk the
 * linked manager's achievements. Besides bulk saves, it writes each achievement as soon as the
 * manager reports progress. A profile with no name is treated as unavailable: loading fails, and
 * saving or resetting does nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex {
    public class AchLoaderPlayerPrefs : UnityAchLoader {
        public bool saveDerivatives;
        public bool verbose;
        /// <summary>
        /// With profile "p1" and code "win", the key is Achievements.p1.win.
        /// </summary>
        public string keyFormat = "Achievements.{0}.{1}";
        protected AchSerializer debugSerializer = new AchSerializer(':', '\n');

        public override void LinkToAchievementManager(AchievementManager achMgr) {
            base.LinkToAchievementManager(achMgr);
            // don't wait for save
            achMgr.OnAchievementProgressed += UponAchievementUpdated;
        }

        public override void LoadData(IAchProfile profile, Action<IAchLoader, IAchProfile, IDictionary<string, int>> callback, Action<IAchLoader, IAchProfile, string> failureCallback = null) {
            if (string.IsNullOrEmpty(profile.Name)) {
                failureCallback?.Invoke(this, profile, string.Empty);
                return;
            }
            IDictionary<string, int> progressData = new Dictionary<string, int>();
            // Only codes known to the manager that have an existing key are returned; achievements
            // with no saved key are left out of the dictionary rather than set to zero.
            foreach (IAchievement ach in achMgr) {
                string saveKey = SaveKey(profile, ach.Code);
                if (PlayerPrefs.HasKey(saveKey)) {
                    progressData[ach.Code] = PlayerPrefs.GetInt(saveKey);
                }
            }
            if (verbose) {
                Debug.Log($"Loaded {progressData.Count} achievements for {profile.Name} from PlayerPrefs: {debugSerializer.SerializePairs(progressData)}", gameObject);
            }
            // The callback receives the dictionary even when it is empty.
            callback?.Invoke(this, profile, progressData);
        }

        public override void SaveAll(IAchProfile profile, IEnumerable<IAchievement> achievements) {
            if (string.IsNullOrEmpty(profile.Name)) {
                return;
            }
            foreach (IAchievement ach in achievements) {
                SaveAch(ach, profile);
            }
        }

        public override void ResetProfile(IAchProfile profile) {
            if (string.IsNullOrEmpty(profile.Name)) {
                return;
            }
            foreach (IAchievement ach in achMgr) {
                PlayerPrefs.DeleteKey(SaveKey(profile, ach.Code));
            }
        }

        protected virtual void UponAchievementUpdated(IAchievement ach) {
            // Progress reported before a named profile is set is not written.
            if (achMgr.Profile == null || string.IsNullOrEmpty(achMgr.Profile.Name)) {
                return;
            }
            SaveAch(ach, achMgr.Profile, verbose);
        }

        protected virtual void SaveAch(IAchievement ach, IAchProfile profile, bool echo = false) {
            // Tiers and collections implement IDerivativeAchievement and compute their state from
            // other achievements, so they are skipped unless saveDerivatives is set.
            if (!saveDerivatives && ach is IDerivativeAchievement) {
                return;
            }
            PlayerPrefs.SetInt(SaveKey(profile, ach.Code), ach.Progress);
            if (echo) {
                Debug.Log($"Saved {ach.Progress} progress on achievement {ach.Code} to PlayerPrefs", gameObject);
            }
        }

        protected virtual string SaveKey(IAchProfile profile, string achCode) {
            return string.Format(keyFormat, profile.Name, achCode);
        }
    }
}
