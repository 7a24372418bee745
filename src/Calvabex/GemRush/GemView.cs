/*
 * Displays a gem icon, an optional second gem, and an optional skill badge. The Set methods store
 * the current gem, second gem and skill and assign sprites. Show turns on the images based on that
 * stored state, and Hide turns them all off without clearing it. The Show methods combine a Set
 * call with Show.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush
{
	public class GemView : MonoBehaviour
	{
		public Gem currentGem { get; protected set; }
		public Skill currentSkill { get; protected set; }
		public Gem? secondGem { get; protected set; }

		public Image mainImage, secondImage, skillImage;

		protected Color _color;
		public Color color {
			get { return _color; }
			set {
				this._color = value;
				// The colour is applied only to the main image.
				this.mainImage.color = this._color;
			}
		}

		public void Show ()
		{
			this.mainImage.enabled = true;
			// The second image appears only when a second gem is stored, and the skill badge only
			// when the skill is not None.
			this.secondImage.enabled = this.secondGem.HasValue;
			this.skillImage.enabled = this.currentSkill != Skill.None;
		}

		public void Hide ()
		{
			this.mainImage.enabled = false;
			this.secondImage.enabled = false;
			this.skillImage.enabled = false;
		}

		public void SetGem (Gem gem, Skill skill = Skill.None)
		{
			this.SetTwoGems(gem, null, skill);
		}

		public void SetTwoGems (Gem gem, Gem? secondGem, Skill skill = Skill.None)
		{
			this.currentGem = gem;
			this.secondGem = secondGem;
			this.currentSkill = skill;
			this.mainImage.sprite = GemCatalog.GemSprite(gem);
			// A skill of None turns the badge off here, but another skill only swaps the sprite;
			// the badge stays hidden until Show is called.
			if (skill == Skill.None)
			{
				this.skillImage.enabled = false;
			}
			else
			{
				this.skillImage.sprite = SkillCatalog.SkillSprite(skill);
			}
			if (!secondGem.HasValue)
			{
				this.secondImage.enabled = false;
			}
			else
			{
				this.secondImage.sprite = GemCatalog.GemSprite(secondGem.Value);
			}
		}

		public void ShowGem (Gem gem, Skill skill = Skill.None)
		{
			this.SetGem(gem, skill);
			this.Show();
		}

		public void ShowGemCode (int gemCode, Skill skill = Skill.None)
		{
			// Lets catalog codes that are passed as plain integers, such as the free, move and
			// victory codes, be shown through the Gem sprite lookup.
			this.ShowGem((Gem)gemCode, skill);
		}

		public void ShowDouble (Gem gem, Skill skill = Skill.None)
		{
			this.SetTwoGems(gem, gem, skill);
			this.Show();
		}

		public void ShowGems (Gem gem, Gem secondGem, Skill skill = Skill.None)
		{
			this.SetTwoGems(gem, secondGem, skill);
			this.Show();
		}

		public void ShowNonGem (Sprite sprite, Skill skill = Skill.None)
		{
			// Stores -1 as the current gem to mark an icon that does not represent a gem.
			this.currentGem = (Gem)(-1);
			this.secondGem = null;
			this.currentSkill = skill;
			this.mainImage.sprite = sprite;
			if (skill != Skill.None)
			{
				this.skillImage.sprite = SkillCatalog.SkillSprite(skill);
			}
			this.Show();
		}
	}
}
