/*
 * Tells whether a derivative achievement lists a code, or another achievement's code, among its
 * SubCodes.
 */
using System;
using System.Linq;

namespace Calvabex {
public static class IDerivativeAchievementExtensions {
    public static bool DependsOn(this IDerivativeAchievement ach, string code) {
        return ach.SubCodes.Contains(code);
    }

    public static bool DependsOn(this IDerivativeAchievement ach, IAchievement other) {
        return ach.DependsOn(other.Code);
    }
}
}
