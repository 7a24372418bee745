/*
 * Shows the skill prompt during the Skill phase, but only while this client has control or the bot
 * loop is running. The prompt carries the current player's skill sprite and name, and its buttons
 * confirm, cancel or open that skill's detail through the shared game view.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {
///
/// Yes/No one-button window
/// The second most direct way to confirm a window.
public class YesNoPanel : GamePanel {

  public Image image;
  public TextMeshProUGUI text;

  override public void UpdateFromGameView(GameView gv) {
    if (gv == null) { gv = GameView.one; }
    var gs = gv.gameState;

    // A missing game state closes the panel, so the lines below that read CurrentPlayer run only
    // when a state exists.
    if ( (gs == null) || (gs.Phase != TurnPhase.Skill)
     || ((!gv.ClientHasControl) && (!gv.botLoop))) {
      Open = false;
    } else {
      Open = true;
      image.sprite = SkillCatalog.SkillSprite(gs.CurrentPlayer.skill);
      text.text = string.Format("Use {0}?", Skills.Name(gs.CurrentPlayer.skill));
    }
  }

  public void Yes() {
    GameView.one.Confirm();
  }

  public void No() {
    GameView.one.Cancel();
  }

  public void ShowSkillDetail() {
    if (GameView.one == null) { return; }
    if (GameView.one.gameState == null) { return; }
    GameView.one.ShowSkillDetail( GameView.one.gameState.CurrentPlayer.skill);
  }
}

} // end namespace
