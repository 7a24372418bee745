/*
 * Holds route marker sprites and dot counts for each route type, read through static lookups on
 * the most recently constructed instance using the RouteType value cast to an index. When the
 * instance, the array or the index is missing, a lookup logs a warning and returns its fallback.
 */
using UnityEngine;

namespace Calvabex.GemRush {
    public class RoutingCatalog : MonoBehaviour {
        public static RoutingCatalog one;

        public Sprite[] uncoloredMarkers;
        public Sprite[] coloredMarkers;
        /// <summary>
        /// DotsPerTile reads this array, which needs one entry per route type in enum order.
        /// </summary>
        public float[] dotsPerTile;

        public RoutingCatalog() {
            one = this;
        }

        public static Sprite UncoloredMarker(RouteType route) {
            if (one != null && one.uncoloredMarkers != null) {
                int i = (int)route;
                if (i >= 0 && i < one.uncoloredMarkers.Length) {
                    return one.uncoloredMarkers[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get uncolored marker for unrecognized route type: " + route);
            return null;
        }

        public static Sprite ColoredMarker(RouteType route) {
            if (one != null && one.coloredMarkers != null) {
                int i = (int)route;
                if (i >= 0 && i < one.coloredMarkers.Length) {
                    return one.coloredMarkers[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get colored marker for unrecognized route type: " + route);
            return null;
        }

        public static float DotsPerTile(RouteType route) {
            if (one != null && one.dotsPerTile != null) {
                int i = (int)route;
                if (i >= 0 && i < one.dotsPerTile.Length) {
                    return one.dotsPerTile[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get dots per tile for unrecognized route type: " + route);
            // An unrecognized route gets 10 dots per tile, not zero or an exception.
            return 10f;
        }
    }
}
