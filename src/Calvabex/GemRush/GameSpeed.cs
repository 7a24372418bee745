/*
 * Gives each GameSpeed a turn length and a bank length in seconds, plus display strings and a
 * nearest-speed lookup. It also supplies a dropdown labelled with the speed names. Closest assumes
 * All yields speeds in rising Turn order, which the enum's declaration order matches.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex.GemRush
{
        /*
    - 24 Hours
    - 12 Hours
    - 3 Minutes
    - 1 Minute
    - 20 Seconds
    */
    /// <summary>
    /// Declared from the shortest turn to the longest, the order GameSpeeds.Closest walks.
    /// </summary>
    public enum GameSpeed { Sec20, Min1, Min3, Hr12, Hr24 }

    public static class GameSpeeds
    {
        /// <summary>
        /// All durations are whole seconds, so Day is 86400.
        /// </summary>
        private const int Second = 1;
        private const int Minute = 60*Second;
        private const int Hour = 60*Minute;
        private const int Day = 24 * Hour;

        public static IEnumerable<GameSpeed> All
        {
            get { return EnumUtil.GetValues<GameSpeed>(); }
        }

        public static int Turn(this GameSpeed speed)
        {
            switch (speed)
            {
                case GameSpeed.Hr24:
                    return Day;
                case GameSpeed.Hr12:
                    return 12*Hour;
                case GameSpeed.Min3:
                    return 3 * Minute;
                case GameSpeed.Min1:
                    return 1 * Minute;
                case GameSpeed.Sec20:
                    return 20 * Second;
                default:
                    Debug.LogWarning("Unrecognized GameSpeed: " + speed);
                    // An unknown value logs a warning and falls back to 5 seconds rather than
                    // throwing.
                    return 5 * Second;
            }
        }

        /// <summary>
        /// Equals Turn for both hour speeds but is larger for the minute and second speeds. An
        /// unknown value gives 0.
        /// </summary>
        public static int Bank(this GameSpeed speed)
        {
            switch (speed)
            {
                case GameSpeed.Hr24:
                    return Day;
                case GameSpeed.Hr12:
                    return 12 * Hour;
                case GameSpeed.Min3:
                    return 10 * Minute;
                case GameSpeed.Min1:
                    return 3 * Minute;
                case GameSpeed.Sec20:
                    return 1 * Minute;
                default:
                    Debug.LogWarning("Unrecognized GameSpeed: " + speed);
                    return 0;
            }
        }

        /// <summary>
        /// Walks speeds from shortest to longest and keeps the last one below secPerTurn. At the
        /// first speed at or above it, it returns whichever of the two is nearer. For example, 100
        /// gives Sec20 then Min1 (diff 40); Min3 is 80 away, so Min1 wins. Values of 20 or less
        /// give Sec20, and values above 86400 fall through to Hr24.
        /// </summary>
        public static GameSpeed Closest(int secPerTurn)
        {
            var closest = GameSpeed.Hr24;
            // Starting at int.MaxValue means that when no speed is below secPerTurn, the first
            // speed reached is returned.
            int absDiff = int.MaxValue;
            foreach (var speed in All)
            {
                int speedSpt = speed.Turn();
                if (speedSpt < secPerTurn)
                {
                    absDiff = secPerTurn - speedSpt;
                    closest = speed;
                }
                else
                {
                    // On a tie, the diff is not greater, so the longer speed is returned.
                    if (speedSpt - secPerTurn > absDiff)
                    {
                        return closest;
                    }
                    else
                    {
                        return speed;
                    }
                }
            }
            return closest;
        }

        public static string Summary(this GameSpeed speed)
        {
            switch (speed)
            {
                case GameSpeed.Hr24:
                    return "24 Hours";
                case GameSpeed.Hr12:
                    return "12 Hours";
                case GameSpeed.Min3:
                    return "3 Minutes";
                case GameSpeed.Min1:
                    return "1 Minute";
                case GameSpeed.Sec20:
                    return "20 Seconds";
                default:
                    Debug.LogWarning("Unrecognized GameSpeed: " + speed);
                    return speed.ToString();
            }
        }

        public static string Name(this GameSpeed speed)
        {
            switch (speed)
            {
                case GameSpeed.Hr24:
                    return "Async Slow";
                case GameSpeed.Hr12:
                    return "Async Fast";
                case GameSpeed.Min3:
                    return "Casual";
                case GameSpeed.Min1:
                    return "Experienced";
                case GameSpeed.Sec20:
                    return "Blitz";
                default:
                    Debug.LogWarning("Unrecognized GameSpeed: " + speed);
                    return speed.ToString();
            }
        }
    }

    /// <summary>
    /// Labels entries with Name rather than the duration text from Summary.
    /// </summary>
    public class GameSpeedDropdown : PrefDropdown<GameSpeed>
    {
        protected override string Label (GameSpeed val)
        {
            return GameSpeeds.Name(val);
        }
    }
}
