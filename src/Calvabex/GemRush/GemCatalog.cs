/*
 * Holds art for gems, cards and player colors that is assigned in the scene, and serves it through
 * static lookups on the one registered instance. Each lookup casts its enum or count to an array
 * index and checks that the instance exists, that the array exists and that the index is in range.
 * When a check fails it logs a warning and returns a fallback: white for colors, null for sprites.
 * The instance registers itself in its constructor, so every lookup returns the fallback until
 * Unity has created the component.
 */
using UnityEngine;

namespace Calvabex.GemRush {
    public class GemCatalog : MonoBehaviour {
        /// <summary>
        /// Each constructor run overwrites this, so every static lookup reads the most recently
        /// constructed catalog.
        /// </summary>
        public static GemCatalog one;

        public GemView gemTemplate;
        public CardView cardTemplate;

        public Sprite cardBackgroundRegular;
        public Sprite cardBackgroundTransmogrified;

        public Material normalMat;
        public Material shinyMat;

        /// <summary>
        /// Each per-gem array is indexed by the Gem value cast to int, so its element order must
        /// follow the enum's order.
        /// </summary>
        public Color[] gemColors;
        public Sprite[] gemSprites;
        public Sprite[] cardBackgrounds;
        public Sprite[] cardExtraGems;
        public Sprite cardDuplicationIcon;
        public Sprite[] gemCardSprites;
        public Sprite[] gemCardSoloSprites;
        public Sprite[] playerSprites;
        public Sprite[] dotSprites;

        // Above Gem#8 is the end of the actual gems used as colors and costs for movement
        public const int FreeGem = 11;
        public const int VictoryGem = 12;
        public const int MoveGem = 13;

        public GemCatalog() {
            one = this;
        }

        /// <summary>
        /// A gem with no entry gets white instead of an exception, so the gem shows up as an
        /// untinted color along with a warning.
        /// </summary>
        public static Color GemColor(Gem gem) {
            if (one != null && one.gemColors != null) {
                int i = (int)gem;
                if (i >= 0 && i < one.gemColors.Length) {
                    return one.gemColors[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get color for unrecognized gem: " + gem);
            return Color.white;
        }

        public static Sprite GemSprite(Gem gem) {
            if (one != null && one.gemSprites != null) {
                int i = (int)gem;
                if (i >= 0 && i < one.gemSprites.Length) {
                    return one.gemSprites[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get gem sprite for unrecognized gem: " + gem);
            return null;
        }

        /// <summary>
        /// The array is indexed directly by the number of gems on the card, so index 0 is the
        /// zero-gem background. A count of -1, or one past the end of the array, logs a warning and
        /// returns null.
        /// </summary>
        public static Sprite CardBackground(int gemsOnCard) {
            if (one != null && one.cardBackgrounds != null && gemsOnCard >= 0 && gemsOnCard < one.cardBackgrounds.Length) {
                return one.cardBackgrounds[gemsOnCard];
            }
            UnityEngine.Debug.LogWarning("Tried to get card background for unsupported gem count: " + gemsOnCard);
            return null;
        }

        public static Sprite CardExtraGem(Gem gem) {
            if (one != null && one.cardExtraGems != null) {
                int i = (int)gem;
                if (i >= 0 && i < one.cardExtraGems.Length) {
                    return one.cardExtraGems[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get card extra gem sprite for unrecognized gem: " + gem);
            return null;
        }

        /// <summary>
        /// The gem count picks the art set: 1 goes to CardSoloSprite and 2 goes to the two-gem
        /// CardSprite overload. Any other count, such as 3, logs a warning and returns null without
        /// reading either array.
        /// </summary>
        public static Sprite CardSprite(Gem gem, int gemsOnCard) {
            switch (gemsOnCard) {
                case 1:
                    return CardSoloSprite(gem);
                case 2:
                    return CardSprite(gem);
                default:
                    UnityEngine.Debug.LogWarning("Tried to get card sprite for unsupported gem count: " + gemsOnCard);
                    return null;
            }
        }

        public static Sprite CardSprite(Gem gem) {
            if (one != null && one.gemCardSprites != null) {
                int i = (int)gem;
                if (i >= 0 && i < one.gemCardSprites.Length) {
                    return one.gemCardSprites[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get card sprite for unrecognized gem: " + gem);
            return null;
        }

        public static Sprite CardSoloSprite(Gem gem) {
            if (one != null && one.gemCardSoloSprites != null) {
                int i = (int)gem;
                if (i >= 0 && i < one.gemCardSoloSprites.Length) {
                    return one.gemCardSoloSprites[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get card sprite for unrecognized gem: " + gem);
            return null;
        }

        /// <summary>
        /// Player and dot sprites are looked up by Gem too, with the gem value standing for a
        /// player's color.
        /// </summary>
        public static Sprite PlayerSprite(Gem gem) {
            if (one != null && one.playerSprites != null) {
                int i = (int)gem;
                if (i >= 0 && i < one.playerSprites.Length) {
                    return one.playerSprites[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get player sprite for unrecognized color: " + gem);
            return null;
        }

        public static Sprite DotSprite(Gem gem) {
            if (one != null && one.dotSprites != null) {
                int i = (int)gem;
                if (i >= 0 && i < one.dotSprites.Length) {
                    return one.dotSprites[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get player dot for unrecognized color: " + gem);
            return null;
        }
    }
}
