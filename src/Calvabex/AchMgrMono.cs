using UnityEngine;

namespace Calvabex {
    /// <summary>
    /// Holds the scene's achievement manager, for the components that reach it by reference.
    /// </summary>
    public abstract class AchMgrMono : MonoBehaviour {
        public AchievementManager achMgr { get; protected set; }
    }
}
