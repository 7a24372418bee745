/*
 * Gives GameView a fresh state with one player, then lays out every tile in the deck on a roughly
 * square grid.
 */
using UnityEngine;
using System.Collections.Generic;
using Calvabex.GemRush;

public class SpawnAllRooms : MonoBehaviour {
    public MapView mapView;

    void Start() {
        GameView.one.gameState = new GameState();
        GameView.one.gameState.players = new List<Player> {
            new Player()
        };

        // The grid has floor(sqrt(count)) columns. For example, 50 tiles give 7 columns and put
        // tile 9 at (2, -1), with rows running downward.
        int cols = Mathf.FloorToInt(Mathf.Sqrt(RoomTiles.deck.Count));
        for (int i = 0; i < RoomTiles.deck.Count; i++) {
            RoomTile tile = RoomTiles.deck[i];
            Loc loc = new Loc(i % cols, (i / cols) * -1);
            mapView.AddRoom(loc, new Room(tile, 0));
        }
    }
}
