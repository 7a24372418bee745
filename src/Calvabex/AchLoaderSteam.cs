/*
 * Loader whose load always reports failure with a null reason and never calls the success
 * callback; it inherits the stub's save and reset, which do nothing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex {
    public class AchLoaderSteam : UnityAchLoaderStub {
        public bool verbose;
        public float secBeforeTimeout = 20f;
        public string achApiNameFormat = "{0}";
        public string statApiNameFormat = "{0}_stat";

        public override void LoadData(IAchProfile profile, Action<IAchLoader, IAchProfile, IDictionary<string, int>> callback, Action<IAchLoader, IAchProfile, string> failureCallback = null) {
            failureCallback?.Invoke(this, profile, null);
        }
    }
}
