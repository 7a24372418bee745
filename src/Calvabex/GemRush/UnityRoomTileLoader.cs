/*
 * Parses the room definitions text into RoomTiles.deck, then prunes the deck. Tiles with no doors
 * are removed, and so are tiles whose name is already in the names list. Tiles without a defined
 * ability are kept but named in a warning. The loader ends by logging how many tiles remain.
 */
using System.Text;
using UnityEngine;
using Calvabex.GemRush;
using System.Collections.Generic;

namespace Calvabex.GemRush {
    public class UnityRoomTileLoader : MonoBehaviour {

        public TextAsset roomDefinitions;

        /// <summary>
        /// Awake runs before any Start, so the deck is filled and pruned before components such as
        /// SpawnAllRooms read it in their own Start.
        /// </summary>
        void Awake() {
            RoomTiles.LoadFromString(roomDefinitions.text);
            List<string> names = new List<string>();
            List<RoomTile> noAbility = new List<RoomTile>();
            List<RoomTile> banned = new List<RoomTile>();
            // Walking from the end means each RemoveAt shifts only tiles that have already been
            // visited.
            for (int i = RoomTiles.deck.Count - 1; i >= 0; i--) {
                RoomTile tile = RoomTiles.deck[i];
                // Tiles with no ability are only logged and stay in the deck, unless they have no
                // doors either; "Void" is expected to have none.
                if (tile.ability == null && tile.tunnel == Tunnel.None && tile.name != "Void" && tile.doors.Count > 0) {
                    noAbility.Add(tile);
                } else if (names.Contains(tile.name)) {
                    banned.Add(tile);
                    RoomTiles.deck.RemoveAt(i);
                } else if (tile.doors.Count == 0) {
                    Debug.LogError(string.Format("Room with no doors: {0} (id {1})", tile.name, tile.id), gameObject);
                    RoomTiles.deck.RemoveAt(i);
                }
            }
            if (noAbility.Count > 0) {
                StringBuilder warning = new StringBuilder();
                warning.Append(noAbility.Count);
                warning.Append(" room tiles with undefined abilities: ");
                warning.Append(noAbility[0].name);
                for (int i = 1; i < noAbility.Count; i++) {
                    warning.Append(", ");
                    warning.Append(noAbility[i].name);
                }
                Debug.LogWarning(warning.ToString(), gameObject);
            }
            if (banned.Count > 0) {
                StringBuilder warning = new StringBuilder();
                warning.Append("Removed ");
                warning.Append(banned.Count);
                warning.Append(" room tiles on the ban list: ");
                warning.Append(banned[0].name);
                for (int i = 1; i < banned.Count; i++) {
                    warning.Append(", ");
                    warning.Append(banned[i].name);
                }
                Debug.LogWarning(warning.ToString(), gameObject);
            }
            Debug.Log(RoomTiles.deck.Count + " room tiles loaded and ready", gameObject);
        }
    }
}
