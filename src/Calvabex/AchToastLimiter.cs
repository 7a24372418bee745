/*
 * Base for components that veto toasts: on Awake it registers CheckToast as a filter on the
 * AchToast on the same GameObject.
 */
using UnityEngine;

namespace Calvabex {
    [RequireComponent(typeof(AchToast))]
    public abstract class AchToastLimiter : MonoBehaviour {
        protected AchToast achToast;

        protected abstract bool CheckToast(IAchievement ach, AchievementManager achMgr);

        protected virtual void Awake() {
            achToast = GetComponent<AchToast>();
            achToast.AddFilter(CheckToast);
        }
    }
}
