using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Calvabex.GemRushServer.Transmission;
using Mathd = System.Math;

namespace Calvabex.GemRush {
///
/// This file contains specialized subclasses for some of the side panels
/// displayed by the game coinciding with a window in a Subsequence.
///

///
/// Panel for showing which player is controlling the current viewpoint.
///
public class SwitchViewpointPanel : GamePanel {

  /// Displays the picture of the pawn associated with a player
  public Image portrait;

  /// The player whose portrait we are showing.
  /// It can be shown earlier than we request it to be.
  int displayedPlayerNum;

  override public void UpdateFromGameView(GameView gv) {
    if (gv == null) { gv = GameView.one; }
    var gs = gv.gameState;

    // Shown only while the client has no viewpoint of its own (-1) but a desired viewpoint is set.
    if ((gs == null)
     || (gv.ViewpointPlayerNum != -1)
     || (gv.DesiredViewpoint == -1)) {
      Open = false;
    } else {
      Open = true;
      // Remembered so that a portrait click pans to the player whose picture is shown, not a later
      // value.
      displayedPlayerNum = gv.DesiredViewpoint;
      if (portrait != null) {
        // DesiredViewpoint is used directly as an index into players, so it must be a valid player
        // number here.
        portrait.sprite = GemCatalog.PlayerSprite(gv.gameState.players[displayedPlayerNum].colorGem);
      }
    }
  }

  public void PortraitClick() {
    GameView.one.PanMapToPlayer(displayedPlayerNum);
  }
}

///
/// Window for warping or confirming a warp
public class WarpPanel : GamePanel {

  public Image image;
  public TextMeshProUGUI text;

  public override void UpdateFromGameView(GameView gv) {
    if (gv == null) { gv = GameView.one; }

    // Opens only when a warp is possible and exactly one hand card is selected.
    if(gv.WarpPossible() && (gv.selectedHandCards.Count == 1)) {
      Open = true;
    } else {
      Open = false;
    }
  }

  public void Yes() {
    GameView.one.ConfirmWarp();
  }

  public void No() {
    GameView.one.CancelWarp();
  }
}


///
/// Yes/No one-button window
/// The second most direct way to confirm a window.
public class YesNoPanel : GamePanel {

  public Image image;
  public TextMeshProUGUI text;

  override public void UpdateFromGameView(GameView gv) {
    if (gv == null) { gv = GameView.one; }
    var gs = gv.gameState;

    // Also opens during a bot loop, so the skill prompt appears even when this client lacks
    // control.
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
