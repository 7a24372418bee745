/*
 * Shows one lobby seat. A seat can be open, closed, a local or remote player, or a bot, and it has
 * a colour portrait, a caption and an optional skill icon with its button. Each property setter
 * stores its value and then redraws the seat. Set changes status, colour and caption together with
 * a single redraw. Making a seat Empty or Blocked resets playerId to 0. The skill icon appears
 * only when skill selection is allowed and the seat is neither open nor closed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Calvabex.GemRush {
  // Used for picking players and skills in the lobby
  public class Slot : MonoBehaviour {

    public enum SlotStatus {
      // Bot statuses are negative
      Empty = 0,
      Local = 1,
      Remote = 2,
      Blocked = 3,
      /// <summary>
      /// The bot values are negative so that IsBot can test the sign alone.
      /// </summary>
      BotNeophyte = -990,
      BotApprentice = -980,
      BotJourneyman = -970,
      BotAdept = -960
    }

    public Image playerPic;
    public TextMeshProUGUI label;
    public Image labelBackground;
    public Button button;
    public Image skillPic;
    public Button skillButton;

    ////////////// Fields //////////////

    private SlotStatus _status;
    private Gem _colorGem = Gem.Warpstone;

    private string _caption;

    private Skill _skill;
    private bool _allowSkillSelect;

    ////////////// Properties //////////////

    public SlotStatus Status {
      get {
        return _status;
      }
      set {
        _status = value;
        // An open or closed seat has no player, so its id is reset to 0.
        if (_status == SlotStatus.Empty || _status == SlotStatus.Blocked) {
          playerId = 0;
        }
        UpdateAppearance();
      }
    }

    public Gem ColorGem {
      get {
        return _colorGem;
      }
      set {
        _colorGem = value;
        UpdateAppearance();
      }
    }

    public string Caption {
      get {
        return _caption;
      }
      set {
        _caption = value;
        UpdateAppearance();
      }
    }

    public Skill AssignedSkill {
      get {
        return _skill;
      }
      set {
        _skill = value;
        UpdateSkill();
      }
    }

    public bool AllowSkillSelect {
      get {
        return _allowSkillSelect;
      }
      set {
        _allowSkillSelect = value;
        UpdateSkill();
      }
    }

    /// <summary>
    /// Stays 0 for Empty and Blocked seats. Other statuses keep whatever id was last assigned.
    /// </summary>
    public long playerId {
      get;
      set;
    }

    ////////////// Public methods //////////////

    // Sets appearance, type, and color
    public void Set(SlotStatus status, Gem colorGem, string caption = "") {
      // The backing fields are written directly, so the seat is redrawn only once, at the end.
      _status = status;
      if (_status == SlotStatus.Empty || _status == SlotStatus.Blocked) {
        playerId = 0;
      }
      _colorGem = colorGem;
      _caption = caption;
      UpdateAppearance();
    }

    ////////////// Private methods //////////////

    private void UpdateAppearance() {
      switch (Status) {
        case SlotStatus.Empty:
          playerPic.color = Color.clear;
          label.text = "Open";
          break;
        case SlotStatus.Blocked:
          playerPic.color = Color.clear;
          label.text = "Closed";
          break;
        default:
          playerPic.color = Color.white;
          playerPic.sprite = GemCatalog.PlayerSprite(ColorGem);
          // An empty caption, which is the default in Set, uses a label based on the status. For
          // example, BotAdept gives "Adept Bot", and Local or Remote gives "Player". A non-empty
          // caption replaces that label.
          if (Caption == string.Empty) {
            switch (Status) {
              case SlotStatus.BotNeophyte:
                label.text = "Neophyte Bot";
                break;
              case SlotStatus.BotApprentice:
                label.text =  "Apprentice Bot";
                break;
              case SlotStatus.BotJourneyman:
                label.text = "Journeyman Bot";
                break;
              case SlotStatus.BotAdept:
                label.text = "Adept Bot";
                break;
              default:
                label.text = "Player";
                break;
            }
          } else {
            label.text = Caption;
          }
          break;
      }
      // Redrawing the appearance also refreshes the skill icon, because that icon depends on
      // Status.
      UpdateSkill();
    }

    private void UpdateSkill() {
      // Seats without a skill image skip the whole skill display, including the button.
      if (skillPic == null) {
        return;
      }
      if (!AllowSkillSelect || Status == SlotStatus.Empty || Status == SlotStatus.Blocked) {
        skillPic.enabled = false;
        skillButton.gameObject.SetActive(false);
      } else {
        skillPic.enabled = true;
        // Skill.Unassigned and Skill.None both get a sprite, the same ones SkillSelect uses for
        // its random and no-skill buttons.
        skillPic.sprite = SkillCatalog.SkillSprite(AssignedSkill);
        skillButton.gameObject.SetActive(true);
      }
    }

    public void ShowSkillDetails() {
      // Unassigned, used for a random pick, has no detail view to open.
      if (AssignedSkill != Skill.Unassigned) {
        GameView.one.ShowSkillDetail(AssignedSkill);
      }
    }

    public bool Occupied() {
      // The default branch covers integer values that match no named status. It logs them and
      // treats them as unoccupied.
      switch (Status) {
        case SlotStatus.Local:
        case SlotStatus.Remote:
        case SlotStatus.BotNeophyte:
        case SlotStatus.BotApprentice:
        case SlotStatus.BotJourneyman:
        case SlotStatus.BotAdept:
          return true;
        case SlotStatus.Empty:
        case SlotStatus.Blocked:
          return false;
        default:
          Debug.LogWarning("Unexpected slot status: " + Status, gameObject);
          return false;
      }
    }

  }

  public static class SlotStatusExt {
    public static bool IsBot(this Slot.SlotStatus status) {
      // Relies on the sign of the enum value. For example, BotAdept (-960) is a bot, and Empty (0)
      // and Local (1) are not.
      return (int)status < 0;
    }
  }
}
