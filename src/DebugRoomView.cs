/*
 * A room view that also shows the assigned tile's id, padded with D2, so 7 becomes "07" and 123
 * stays "123".
 */
using UnityEngine;
using UnityEngine.UI;
using Calvabex.GemRush;

public class DebugRoomView : RoomView {
    public Text debug_RoomID;

    public override IRoom GameRoom {
        get {
            return base.GameRoom;
        }
        set {
            base.GameRoom = value;
            if (debug_RoomID != null) {
                debug_RoomID.text = string.Format("{0:D2}", value.Tile.id);
            }
        }
    }
}
