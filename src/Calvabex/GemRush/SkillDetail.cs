/*
 * Fills a panel's image and three text fields from one skill, and remembers that skill so Cycle
 * can step to the next one.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Calvabex.GemRush {
    public class SkillDetail : HideGroup {

        public Image bigSkillImage;

        public TextMeshProUGUI title;
        public TextMeshProUGUI description;
        public TextMeshProUGUI flavor;

        public Skill DisplayedSkill { get; private set; }
        public void Set(Skill skill) {
            DisplayedSkill = skill;
            bigSkillImage.sprite = SkillCatalog.BigSprite(skill);
            title.text = Skills.Name(skill);
            description.text = Gems.SubSprites(Skills.Description(skill));
            flavor.text = Skills.Flavor(skill);
        }
        public void Cycle() {
            var next = (int)DisplayedSkill + 1;
            // Wraps after 20 back to 1, so cycling from 20 shows skill 1, and the value 0 is never
            // reached by cycling.
            if (next > 20) next = 1;
            Set((Skill)next);
        }

    }
}
