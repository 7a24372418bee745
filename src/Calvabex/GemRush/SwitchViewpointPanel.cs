using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {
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

} // end namespace
