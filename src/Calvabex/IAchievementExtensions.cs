/*
 * Helpers over an achievement and its tiers, where the achievement itself counts as the first
 * tier.
 */
using System.Collections.Generic;

namespace Calvabex {
public static class IAchievementExtensions {
    public static void Reset(this IAchievement ach) {
        ach.LoadProgress(0);
    }

    /// <summary>
    /// A null Tiers list yields just the achievement.
    /// </summary>
    public static IEnumerable<IAchievement> AllTiers(this IAchievement ach) {
        yield return ach;
        if(ach.Tiers != null)
            foreach(var tier in ach.Tiers)
                yield return tier;
    }

    /// <summary>
    /// The last tier, or the achievement itself when there are none.
    /// </summary>
    public static IAchievement HighestTier(this IAchievement ach) {
        if(ach.Tiers != null && ach.Tiers.Count > 0) {
            return ach.Tiers[ach.Tiers.Count - 1];
        } else return ach;
    }

    /// <summary>
    /// Null when every tier, the base included, is complete.
    /// </summary>
    public static IAchievement FirstIncompleteTier(this IAchievement ach) {
        foreach(var tier in ach.AllTiers())
            if(!tier.Complete) 
                return tier;
        return null;
    }

    public static int NumCompleteTiers(this IAchievement ach) {
        int count = 0;
        foreach(var tier in ach.AllTiers())
            if(tier.Complete)
                count++;
        return count;
    }
}
}
