using System.Collections;
using UnityEngine;
using TMPro;

namespace Calvabex.GemRush {

/// Panel for text that shows when some modal behaviors are being used
/// to tell the player what is informative
public class ContextInstruction : MonoBehaviour {

  /// The tutorial text this panel will show
  public TextMeshProUGUI text;

  /// Shows the background element when any text is present
  public Hideable window;
  /// Confirm button (sometimes shown)
  public Hideable confirmButton;
  /// Cancel button (sometimes shown)
  /// should be disabled when confirm button is up
  public Hideable cancelButton;
  /// Text of the cancel button
  public TMP_Text cancelText;

  /// Called by GameView when the game state updates
  public void UpdateFromGameView(GameView gv) {
    // Hidden unless this client controls play or a bot loop is running.
    if ( (gv == null)
      || ( ! gv.ClientHasControl
        && ! gv.botLoop)
      || (gv.gameState == null)) {
      Hide();
      return;
    }
    var gs = gv.gameState;
    var subseq = gs.subseq;

    bool show = false;
    bool confirm = false;
    bool cancel = false;
    string cancelLabel = "Cancel";

    // The skill prompt takes priority over any subsequence or turn phase.
    if (gv.UsingSkill) {
      switch(gs.CurrentPlayer.skill) {
        case Skill.Harmonization:
        case Skill.Purification:
          show = true;
          cancel = true;
          text.text = "Choose a card to modify";
          break;
        default:
          Debug.LogWarning("Using unexpected skill:" + gs.CurrentPlayer.skill, gameObject);
          break;
      }
    } else if (subseq != null) {
      switch (gs.subseqPhase) {
        case SubseqPhase.Discard:
          show = true;
          confirm = true;
          cancel = true;
          switch (subseq.discard) {
            case DiscardType.None:
              Debug.LogWarning("Trying to discard none");
              text.text = "Discard None";
              break;
            case DiscardType.One:
              text.text = "Discard One";
              break;
            case DiscardType.All:
              text.text = "Discard All";
              break;
            case DiscardType.AnyAmount:
              text.text = "Discard Any Number";
              break;
            case DiscardType.OrichalcumOrDiamond:
              text.text = "Discard <size=125%><sprite name=\"D\"></size> or <size=125%><sprite name=\"A\"></size>";
              break;
            default:
              // For any other discard type the value is cast to a Gem, so those values must line
              // up with Gem values.
              text.text = "Discard <size=125%>" + Gems.Sprite((Gem) subseq.discard) + "</size>";
              break;
          }
          break;
        case SubseqPhase.Warp:
          switch (subseq.drawType) {
            case SubseqType.MineCart:
              show = true;
              cancel = true;
              text.text = "Choose a Mine Cart to move to";
              break;
            case SubseqType.Portal:
              show = true;
              cancel = true;
              text.text = "Choose a room to move to";
              break;
            default:
              show = false;
              break;
          }
          break;
        case SubseqPhase.Destroy:
          cancel = true;
          cancelLabel = "None";
          show = true;
          text.text = "Choose an empty room to destroy";
          break;
        case SubseqPhase.CopyAbility:
          cancel = true;
          show = true;
          text.text = "Choose an occupied room to use";
          break;
        case SubseqPhase.Swap:
          cancel = true;
          show = true;
          text.text = "Choose a player to swap with";
          break;
          //  The rest have no cue text
        default:
          show = false;
          break;
      }
    } else {
      switch (gs.Phase) {
        case TurnPhase.Discard:
          show = true;
          confirm = true;
          int limit = gs.CurrentPlayer.MaxHandSize;
          // A negative prestidigitationLimit means no limit is set.
          if (gs.CurrentPlayer.prestidigitationLimit >= 0) {
            // Don't stack with patience. Patience wins
            // If the player has spent patience, they must obey pres limit
            if (gs.CurrentPlayer.patience) {
              limit = gs.CurrentPlayer.prestidigitationLimit;
            } else {
              limit = Mathf.Min(limit, gs.CurrentPlayer.prestidigitationLimit);
            }
          }
          // Shows how many cards are over the limit, for example 9 in hand with a limit of 7 shows
          // "Discard 2".
          text.text = "Discard " + (gs.CurrentPlayer.hand.Count - limit);
          break;
        case TurnPhase.Burn:
         // Bots burn without this hint, so it is shown only to a human.
         if ( ! gv.botLoop ) {
          show = true;
          text.text = "Burn 3 cards.\nUsually you burn from the deck.\nYou may optionally burn from any players' hands.";
         } else {
           show = false;
         }
         break;
         default:
         show = false;
         break;
      }
    }

    if ( ! show) {
      Hide();
      return;
    }

    Show();
    confirmButton.SetVisible(confirm);
    cancelButton.SetVisible(cancel);
    cancelText.text = cancelLabel;
  }

  private void Show() {
    window.Show();
  }

  private void Hide() {
    // Hide the panel
    window.Hide();
    // And reset the text after the panel animates away
    StartCoroutine(BlankTextAfterDelay());
  }

  IEnumerator BlankTextAfterDelay() {
    // Waits the hide animation's duration in real time, then clears the text only if no Show
    // happened in between.
    yield return new WaitForSecondsRealtime(window.defaultTime);
    if (window.Hidden) {
      text.text = string.Empty;
    }
  }
}

} // end namespace
