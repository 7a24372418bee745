/*
 * Serves a small and a big sprite for each skill from the most recently constructed instance. A
 * missing instance, array or index logs a warning and returns null.
 */
using UnityEngine;

namespace Calvabex.GemRush {
    public class SkillCatalog : MonoBehaviour {
        public static SkillCatalog one;

        /// <summary>
        /// Both arrays must follow the order of the Skill enum, because a skill's value is used
        /// directly as the index.
        /// </summary>
        public Sprite[] skillSprites;
        public Sprite[] bigSkillSprites;

        public SkillCatalog() {
            one = this;
        }

        public static Sprite SkillSprite(Skill skill) {
            if (one != null && one.skillSprites != null) {
                int i = (int)skill;
                if (i >= 0 && i < one.skillSprites.Length) {
                    return one.skillSprites[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get skill sprite for unrecognized skill: " + skill);
            return null;
        }

        public static Sprite BigSprite(Skill skill) {
            if (one != null && one.bigSkillSprites != null) {
                int i = (int)skill;
                if (i >= 0 && i < one.bigSkillSprites.Length) {
                    return one.bigSkillSprites[i];
                }
            }
            UnityEngine.Debug.LogWarning("Tried to get big sprite for unrecognized skill: " + skill);
            return null;
        }
    }
}
