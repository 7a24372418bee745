/*
 * Fills one card from a NetGame: its description, an optional speed label, a mode icon, a player
 * count and a status line, and then passes the game to an optional clock. ShowGame must run before
 * Click, because Click raises onGameClicked with the game that ShowGame stored. The status line
 * depends on whether the game has started. Started games show whether the game has ended or whose
 * turn it is. Unstarted games show how the lobby is open.
 */
using Calvabex.GemRushServer.Transmission;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {
  // Card showing the summary of one online game
  public class GameInfocard : MonoBehaviour {

    public TextMeshProUGUI desc;
    public TextMeshProUGUI players;
    public TextMeshProUGUI speed;
    public TextMeshProUGUI status;
    public Image mode;
    public Image bg;
    public Sprite rushSprite;
    public Sprite crisisSprite;

    /// <summary>
    /// Optional. When it is set, ShowGame gives it the game and updates it at once.
    /// </summary>
    public Clock clock;

    ////////////// Fields //////////////

    private int lastTurnSec;
    private int lastBankSec;

    ////////////// Properties //////////////

    public NetGame Game { get; protected set; }
    private NetworkManager netMgr { get { return NetworkManager.one; } }

    ////////////// Events //////////////
    public event Action<NetGame> onGameClicked;

    ////////////// Public methods //////////////

    public void Click() {
      if (onGameClicked != null) {
        onGameClicked(Game);
      }
    }

    /// <summary>
    /// ourUserID defaults to 0, and "Your Turn" appears only when game.activeUserID equals it.
    /// </summary>
    public void ShowGame(NetGame game, long ourUserID = 0) {
      Game = game;
      desc.text = game.description;
      if (speed != null) {
        // The turn time is matched to the nearest preset speed, so the label shows that preset's
        // summary rather than the raw turn time.
        GameSpeed gameSpeed = GameSpeeds.Closest(game.turnTime);
        speed.text = GameSpeeds.Summary(gameSpeed) + "/turn";
      }
      switch (game.Mode()) {
        case GameMode.Rush:
          mode.sprite = rushSprite;
          break;
        case GameMode.Crisis:
          mode.sprite = crisisSprite;
          break;
        default:
          // An unknown mode clears the icon instead of keeping the sprite from an earlier game.
          Debug.LogWarning("Unrecognized game mode: " + game.Mode(), gameObject);
          mode.sprite = null;
          break;
      }
      // Started games show the fixed count, for example "4 players". Unstarted games show a
      // capacity, for example "up to 4 players", and a maxPlayers of 1 gives the singular "up to 1
      // player".
      if (game.HasStarted()) {
        if (game.maxPlayers == 1) {
          players.text = "1 player";
        } else {
          players.text = game.maxPlayers + " players";
        }
        if (game.HasEnded()) {
          status.text = "Game Over";
        } else if (game.activeUserID == ourUserID) {
          status.text = "Your Turn";
        } else {
          status.text = "Not Your Turn";
        }
      } else {
        if (game.maxPlayers == 1) {
          players.text = "up to 1 player";
        } else {
          players.text = "up to " + game.maxPlayers + " players";
        }
        switch (game.status) {
          case NetGame.Status.New:
            status.text = "Private";
            break;
          case NetGame.Status.Open:
            status.text = "Public";
            break;
          case NetGame.Status.Closed:
            status.text = "Closed";
            break;
          case NetGame.Status.Full:
            status.text = "Full";
            break;
          default:
            // Any other status still shows its enum name, so the status line is always set.
            status.text = game.status.ToString();
            Debug.LogWarning("Unexpected game status: " + game.status, gameObject);
            break;
        }
      }
      if (clock != null) {
        clock.Game = game;
        clock.UpdateClock();
      }
    }

  }

}
