using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {
///
/// This file contains specialized subclasses for GamePanels used for
/// window ShiftWindows
///

///
/// Code for the SCRYING POOL window, a translucent panel on top of the map
/// that allows the player to rearrange new rooms before adding them
///
public class ScryingPoolPanel : GamePanel {

  /// Label shown with the instruction.
  public TextMeshProUGUI instruction;

  /// Button to confirm the selection.
  public Hideable confirmButton;

  /// We will spread the tiles across this space
  public Spread spread;

  /// Instantiate tiles from this
  public RoomView roomTemplate;

  override public void UpdateFromGameView(GameView gv) {
    if (gv == null) { gv = GameView.one; }
    var gs = gv.gameState;

    // The window opens only for a subsequence whose draw type is ReorderTiles; a null state or
    // subsequence closes it.
    if ((gs == null) || (gs.subseq == null)|| !UsesThisWindow(gs.subseq)) {
      Open = false; // Do not need to use this window (various reasons
    } else if ( gv.ClientHasControl || (gs.mode == GameMode.Crisis)) {
      Open = true;
      SyncTiles(gs.tilesFound);

      confirmButton.SetHidden(! gv.ClientHasControl );
    } else {
      Open = false; // Do not need to use this window (various reasons
    }
  }

  bool UsesThisWindow(Subsequence subseq) {
    switch(subseq.drawType) {
      case SubseqType.ReorderTiles: return true;
    }
    return false;
  }

  void SyncTiles(IEnumerable<RoomTile> tilesToShow) {
    var newTiles = tilesToShow.ToList();

    // Remove any tiles currently in the spread
    // that are not in the new list
    // Remove any new tiles that are already in the spread
    for (int slot = spread.Count -1; slot >= 0; slot--) {
      var rv = spread[slot].GetComponent<RoomView>();
      if (rv != null) {
        // Remove doubles as the membership test: a tile already shown is dropped from the add
        // list, so it is neither rebuilt nor duplicated and keeps its current slot.
        bool alreadyShown = newTiles.Remove(rv.GameRoom.Tile);
        if (! alreadyShown) {
          spread.RemoveAt(slot);
        }
      }
    }

    List<GameObject> addList = new List<GameObject>();
    // Add new tiles into the spread
    foreach(var newrt in newTiles) {
      addList.Add(InstantiateTile(newrt).gameObject);
    }
    // New tiles are appended after the kept ones, so a reordering the player has already made
    // survives a refresh.
    spread.AddRange(addList);
  }

  RoomView InstantiateTile(RoomTile tile) {
    var room = new Room(tile);

    RoomView rv = Instantiate(roomTemplate);
    rv.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
    rv.gameObject.SetActive(true);

    rv.GameRoom = room;
    rv.mapView = null; // Don't turn this into a mini-board
    var rvRT = rv.GetComponent<RectTransform>();

    var spr = spread.frameTemplate;

    // Scales the room by the ratio of summed width and height. A 100x100 frame and a 200x200 room
    // give 200/400 = 0.5.
    float scale = (spr.rect.width + spr.rect.height) / (rvRT.rect.width + rvRT.rect.height);
    rvRT.localScale = Vector3.one * scale;

    foreach(var door in rv.doors) {
      // Doors are forced fully opaque and snapped into place, so a preview tile shows no retract
      // animation.
      door.retractedOpacity = 1.0f;
      door.MoveInstant();
    }
    return rv;
  }

  /// Confirm permutation button
  public void ConfirmPermutation() {
    if (GameView.one.ClientHasControl) { // Sanity check. Button should not be enabled otherwise
      // The tile ids are sent in the order they currently sit in the spread; that order is the
      // chosen permutation.
      Order o = new Order(OrderType.ChooseCard, spread.Contents<RoomView>().Select(rv => rv.GameRoom.Tile.id));
      GameView.one.TryOrder(o);
    }
  }
}

} // end namespace
