/*
 * Base for loaders that are plain objects rather than components. It supplies a fixed priority of
 * 100 and registers itself with a manager when linked, leaving load, save and reset to subclasses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex {
    public abstract class AchLoaderBase : IAchLoader {
        public virtual int Priority => 100;

        public abstract void LoadData(IAchProfile profile, Action<IAchLoader, IAchProfile, IDictionary<string, int>> callback, Action<IAchLoader, IAchProfile, string> failureCallback = null);

        public abstract void SaveAll(IAchProfile profile, IEnumerable<IAchievement> achievements);

        public abstract void ResetProfile(IAchProfile profile);

        public virtual void LinkToAchievementManager(AchievementManager achMgr) {
            achMgr.RegisterLoader(this);
        }
    }
}
