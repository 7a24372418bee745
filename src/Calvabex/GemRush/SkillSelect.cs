/*
 * Pop-up that picks a skill for one lobby slot. Start fills the buttons with the enabled skills
 * sorted by name. Each button is wired to SelectSkill, and every ComplexClick on a button opens
 * the skill's detail view. The random and no-skill buttons map to Skill.Unassigned and Skill.None.
 * OpenForSlot records the slot before showing the pop-up, and SelectSkill passes that slot and the
 * chosen skill to lobby.ChooseSkill before hiding it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {

  // Pop-up window for choosing the skill of a lobby slot
  public class SkillSelect : HideGroup {

    public Lobby lobby;
    public int activeSlot;

    public Button[] skillButtons;
    public TMP_Text[] skillLabels;

    public Button randomButton;
    public Button noSkillButton;

    ////////////// Fields //////////////

    protected List<Skill> skillsBySlot;

    ////////////// Protected & private methods //////////////

    protected override void Start() {
      base.Start();
      int index = 0;
      // The position of a skill in skillsBySlot matches its button index, and ShowSkillDetails
      // relies on that order.
      skillsBySlot = Skills.Enabled().OrderBy(Skills.Name).ToList();
      foreach (Skill skill in skillsBySlot) {
        // Skills beyond the last button are dropped with a warning.
        if (index >= skillButtons.Length) {
          Debug.LogWarning("Not enough skill slots in SkillSelect", gameObject);
          break;
        }
        // A null button still takes up its index, so later skills keep their places in line with
        // skillsBySlot.
        if (skillButtons[index] == null) {
          Debug.LogWarning("Null skill button #" + index, gameObject);
        } else {
          // This copy lets each listener capture the skill from this iteration.
          Skill skillForClick = skill;
          skillButtons[index].onClick.AddListener(() => {
            SelectSkill(skillForClick);
          });
          Image image = skillButtons[index].image;
          if (image != null) {
            image.sprite = SkillCatalog.SkillSprite(skill);
          }
          foreach (ComplexClick click in skillButtons[index].GetComponents<ComplexClick>()) {
            void handler() {
              GameView.one.ShowSkillDetail(skillForClick);
            }
            click.onClick.AddListener(handler);
          }
          // Labels are optional and may be fewer than the buttons.
          if (index < skillLabels.Length && skillLabels[index] != null) {
            skillLabels[index].text = Skills.Name(skill);
          }
        }
        index++;
      }
      if (randomButton != null) {
        randomButton.onClick.AddListener(() => {
          SelectSkill(Skill.Unassigned);
        });
        Image image = randomButton.image;
        if (image != null) {
          image.sprite = SkillCatalog.SkillSprite(Skill.Unassigned);
        }
      }
      if (noSkillButton != null) {
        noSkillButton.onClick.AddListener(() => {
          SelectSkill(Skill.None);
        });
        Image image = noSkillButton.image;
        if (image != null) {
          image.sprite = SkillCatalog.SkillSprite(Skill.None);
        }
      }
    }

    ////////////// Public methods /////////////////

    public void OpenForSlot(int slot) {
      activeSlot = slot;
      Show();
    }

    public void Cancel() {
      Hide();
    }

    public void SelectSkill(Skill skill) {
      lobby.ChooseSkill(activeSlot, skill);
      Hide();
    }

    public void ShowSkillDetails(int slotNum) {
      // An index outside the list is ignored.
      if (slotNum < 0 || slotNum >= skillsBySlot.Count) {
        return;
      }
      Skill skill = skillsBySlot[slotNum];
      GameView.one.ShowSkillDetail(skill);
    }

  }

}
