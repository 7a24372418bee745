/*
 * Base for loaders that live on GameObjects, with a priority set in the inspector. Linking stores
 * the manager before registering, so subclasses can use achMgr once linked. Load, save and reset
 * are left to subclasses.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex {
    public abstract class UnityAchLoader : MonoBehaviour, IAchLoader {
        public int priority = 100;
        protected AchievementManager achMgr;

        public virtual int Priority => priority;

        public abstract void LoadData(IAchProfile profile, Action<IAchLoader, IAchProfile, IDictionary<string, int>> callback, Action<IAchLoader, IAchProfile, string> failureCallback = null);

        public abstract void SaveAll(IAchProfile profile, IEnumerable<IAchievement> achievements);

        public abstract void ResetProfile(IAchProfile profile);

        public virtual void LinkToAchievementManager(AchievementManager achMgr) {
            this.achMgr = achMgr;
            achMgr.RegisterLoader(this);
        }
    }
}
