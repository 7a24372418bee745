/*
 * Adapts UnityEngine.Random to IRand through a shared instance, so every draw reads and advances
 * Unity's global random state.
 */
using Calvabex;
using UnityEngine;

namespace Calvabex {
    public class UnityIRand : IRand {
        public static UnityIRand Instance = new UnityIRand();

        public int RandInt(int max_exclusive) {
            return Random.Range(0, max_exclusive);
        }

        public int RandInt(int min_inclusive, int max_exclusive) {
            return Random.Range(min_inclusive, max_exclusive);
        }

        public float RandFloat() {
            return Random.Range(0f, 1f);
        }

        public float RandFloat(float min_inclusive, float max_exclusive) {
            return Random.Range(min_inclusive, max_exclusive);
        }
    }
}
