/*
 * Adds a game-speed setting to the base preference manager and registers it after the base
 * preferences when the dictionary is built.
 */
using System;

namespace Calvabex.GemRush {
    public class GemRushPrefManager : PrefManager {
        [Serializable]
        public class SpeedPref : EnumPref<GameSpeed> { }
        
        public SpeedPref speedPref;

        protected override void AddPrefsToDictionary() {
            base.AddPrefsToDictionary();
            AddPref(speedPref);
        }
    }
}
