/*
 * Holds room art assigned in the scene and serves it through static lookups on the most recently
 * constructed instance. Scroll sprites are chosen by a tile's ability cost. Writing sprites,
 * feature sprites and feature materials all use the tile's backgroundId as their index.
 */
using UnityEngine;

namespace Calvabex.GemRush {
    public class RoomCatalog : MonoBehaviour {
        public static RoomCatalog one;

        public RoomView roomTemplate;
        public Sprite[] scrollSprites;
        public Sprite[] writingSprites;
        public Sprite[] featureSprites;
        public Material[] featureMaterials;

        public RoomCatalog() {
            one = this;
        }

        /// <summary>
        /// Action, Move and Free map to scroll sprites 0, 1 and 2. Any other cost logs an error and
        /// falls back to sprite 0.
        /// </summary>
        public static Sprite ScrollSprite(RoomTile tile) {
            switch (tile.abilityCost) {
                case ActionCost.Action:
                    return one.scrollSprites[0];
                case ActionCost.Move:
                    return one.scrollSprites[1];
                case ActionCost.Free:
                    return one.scrollSprites[2];
                default:
                    UnityEngine.Debug.LogError("Unrecognized ability cost in RoomCatalog: " + tile.abilityCost);
                    return one.scrollSprites[0];
            }
        }

        /// <summary>
        /// A null tile returns null without a warning, and an id outside the array logs a warning
        /// and returns null. The three arrays indexed by backgroundId must line up, so that one id
        /// picks a matching writing sprite, feature sprite and material.
        /// </summary>
        public static Sprite WritingSprite(RoomTile tile) {
            if (tile != null) {
                int id = tile.backgroundId;
                if (id >= 0 && id < one.writingSprites.Length) {
                    return one.writingSprites[id];
                }
                UnityEngine.Debug.LogWarning("Tried to get room writing for unrecognized ID: " + id);
            }
            return null;
        }

        public static Sprite FeatureSprite(RoomTile tile) {
            if (tile != null) {
                int id = tile.backgroundId;
                if (id >= 0 && id < one.featureSprites.Length) {
                    return one.featureSprites[id];
                }
                UnityEngine.Debug.LogWarning("Tried to get room background for unrecognized ID: " + id);
            }
            return null;
        }

        public static Material FeatureMaterial(RoomTile tile) {
            if (tile != null) {
                int id = tile.backgroundId;
                if (id >= 0 && id < one.featureMaterials.Length) {
                    return one.featureMaterials[id];
                }
                UnityEngine.Debug.LogWarning("Tried to get room background material for unrecognized ID: " + id);
            }
            return null;
        }
    }
}
