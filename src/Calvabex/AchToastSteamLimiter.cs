/*
 * Limiter whose check approves every achievement, so it never blocks a toast.
 */
using UnityEngine;

namespace Calvabex {
    public class AchToastSteamLimiter : AchToastLimiter {
        protected override bool CheckToast(IAchievement ach, AchievementManager achMgr) => true;
    }
}
