/*
 * Shows the end-of-game results for Rush mode. Players are sorted by score, highest first, and
 * every player tied at the top score is flagged as a winner. The slots are refilled and the
 * fade-in replayed only when the sorted player sequence changes or the panel newly opens. Score
 * changes alone are not checked.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Calvabex.GemRush {

/// Show the players results in Gem Rush
public class WinRushPanel : GamePanel {

  public TextMeshProUGUI title;
  public GameObject[] rows; // group the players into rows

  public List<ResultPlayer> players;
  public RectTransform playersArea;

  /// <summary>
  /// Holds the sorted list from the last refill. DoAnimation reads its count to find the slots to
  /// fade.
  /// </summary>
  List<Player> lastPlayers = null;

  NetworkManager netMgr { get { return NetworkManager.one; }}

  public override void UpdateFromGameView(GameView gv) {
    if (gv == null) { gv = GameView.one; }
    var gs = gv.gameState;

    if ((gs == null) || ( gs.mode != GameMode.Rush) || (! gs.gameIsOver)) {
      Open = false;
    } else {
      bool startAnimation = ! Open;
      Open = true;

      List<Player> currentPlayers = PlayersToShow(gs);

      // PlayersToShow builds a new list on each call, so the check compares the players element by
      // element, in sorted order.
      if ((lastPlayers == null)
      ||  ( ! lastPlayers.SequenceEqual(currentPlayers)) ) {
        startAnimation = true;
        lastPlayers = currentPlayers;
        // We need to assign and animate the display for each players' results
        var playerCount = currentPlayers.Count;
        // For example, with scores 12, 12, 9 the high score is 12, and both of the first two slots
        // get winner = true.
        var highScore = currentPlayers[0].score; // Players are already sorted descending by score
        SetRows(playerCount);
        var unused = UnusedSlots(playerCount);
        foreach(var rp in unused) {
          rp.gameObject.SetActive(false);
        }
        int i = 0;
        foreach(var rp in Slots(playerCount)) {
          rp.portrait.sprite = GemCatalog.PlayerSprite(currentPlayers[i].colorGem);
          rp.points = currentPlayers[i].score;

          // The controller is looked up by playerNum, not by sorted position.
          var controller = gv.controlManager.controllerForPlayer[currentPlayers[i].playerNum];
          var controlType = controller.controlType;
          switch(controlType) {
            case PlayerControlType.BotNeophyte:
              rp.playerName.text = "Neophyte Bot";
              break;
            case PlayerControlType.BotApprentice:
              rp.playerName.text = "Apprentice Bot";
              break;
            case PlayerControlType.BotJourneyman:
              rp.playerName.text = "Journeyman Bot";
              break;
            case PlayerControlType.BotAdept:
              rp.playerName.text = "Adept Bot";
              break;
            // Non-bot players take their name from netGame by playerNum; the name is blank when
            // offline or unmatched.
            default:
              if (netMgr.netGame == null) {
                rp.playerName.text = string.Empty;
              } else {
                var netPlayer = netMgr.netGame.players.Find( netp => netp.playerNum == currentPlayers[i].playerNum );
                if (netPlayer == null) {
                  rp.playerName.text = string.Empty;
                } else {
                  rp.playerName.text = netPlayer.name;
                }
              }
              break;
          }

          rp.winner = (currentPlayers[i].score >= highScore);
          rp.gameObject.SetActive(true);
          i++;
        }

        LayoutRebuilder.MarkLayoutForRebuild(playersArea);

        foreach(var go in rows) {
          if (go.activeSelf) {
            LayoutRebuilder.MarkLayoutForRebuild(go.GetComponent<RectTransform>());
          }
        }
      }

      if (startAnimation) {
        StartCoroutine(DoAnimation());
      }
    }
  }

  IEnumerator DoAnimation() {
    int pos = 0;
    foreach(var rp in Slots(lastPlayers.Count)) {
      rp.Animate(pos * 0.1f);
      pos ++; // Slightly stagger the entrance of succesive canvasgroup fade
    }
    // Only the staggered fades are started; the coroutine then ends after one frame.
    yield return null;
  }

  List<Player> PlayersToShow(GameState gs) {
    // OrderByDescending is a stable sort, so tied players keep their order from gs.players.
    var sorted = gs.players.OrderByDescending(p => p.score);

    return sorted.ToList();
  }

  /// <summary>
  /// Three rows, switched on at 1, 3 and 5 players.
  /// </summary>
  void SetRows(int playerCount) {
    rows[0].SetActive( playerCount >= 1);
    rows[1].SetActive( playerCount >= 3);
    rows[2].SetActive( playerCount >= 5);
  }

  // We need a different algorithm for arranging them
  // So that the earlier ones go on the top row
  IEnumerable<ResultPlayer> Slots(int playerCount) {
    switch(playerCount) {
      case 0: break;
      case 1:
        yield return players[0]; break;
      case 2:
        yield return players[0];
        yield return players[1];
        break;
      case 3:
        yield return players[0];
        yield return players[2];
        yield return players[3];
        break;
      case 4:
        yield return players[0];
        yield return players[1];
        yield return players[2];
        yield return players[3];
        break;
      case 5:
        yield return players[0];
        yield return players[1];
        yield return players[2];
        yield return players[5];
        yield return players[6];
        break;
      case 6:
        yield return players[0];
        yield return players[1];
        yield return players[2];
        yield return players[3];
        yield return players[5];
        yield return players[6];
        break;
      default:
        foreach(var p in players) { yield return p; }
        break;
    }
  }
  /// <summary>
  /// Every entry that Slots leaves out for this count; Slots is walked again on each Contains call.
  /// </summary>
  IEnumerable<ResultPlayer> UnusedSlots(int playerCount) {
    var usedSlots = Slots(playerCount);
    foreach(var p in players) {
      if ( ! usedSlots.Contains(p)) {
        yield return p;
      }
    }
  }
}

} // end namespace
