/*
 * Opens the warp window only while the game view allows a warp and exactly one hand card is
 * selected. Its Yes and No buttons pass the choice to the shared game view.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {
///
/// Window for warping or confirming a warp
public class WarpPanel : GamePanel {

  public Image image;
  public TextMeshProUGUI text;

  public override void UpdateFromGameView(GameView gv) {
    if (gv == null) { gv = GameView.one; }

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

} // end namespace
