/*
 * Loader for when no data source exists: every load reports failure with a fixed reason and never
 * calls the success callback, while save and reset do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex {
    public class UnityAchLoaderStub : UnityAchLoader {
        public override void LoadData(IAchProfile profile, Action<IAchLoader, IAchProfile, IDictionary<string, int>> callback, Action<IAchLoader, IAchProfile, string> failureCallback = null) {
            failureCallback?.Invoke(this, profile, "Achievement Data Source Unavailable");
        }

        public override void SaveAll(IAchProfile profile, IEnumerable<IAchievement> achievements) {}

        public override void ResetProfile(IAchProfile profile){}
    }
}
