/*
 * Shows the end-of-game results for Crisis mode: the panel opens only when the game state is in
 * Crisis mode and the game is over. Each UpdateFromGameView call compares the player list and
 * summed team score with cached values, and refills the result slots only when they differ. The
 * animation restarts on those changes or when the panel newly opens. DoAnimation fades the slots
 * in and counts the team score up through ShowScore, which recolours the tier labels, picks the
 * banner and slides the tier strip. Slots and UnusedSlots decide which ResultPlayer entries a
 * given player count uses.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex.GemRush {

/// Show the players results in Gem Rush
public class WinCrisisPanel : GamePanel {

  /// Over top the tiers
  public TextMeshProUGUI title;

  public string labelFormat = "{0} - {1}";

  /// <summary>
  /// ShowScore walks this array from the last index to the first; the first entry met whose
  /// pointsRequired is at most the shown score is marked won, and every entry before it is marked
  /// passed whatever its own threshold.
  /// </summary>
  [System.Serializable]
  public struct Tier {
    /// Points
    public int pointsRequired;
    /// Name of achievement
    public string name;
    /// Where to show the name
    public TextMeshProUGUI label;

    /// Banner to dipslay next to the score
    public Sprite bannerSprite;
  }

  /// Points score display
  public TextMeshProUGUI score;
  /// Next to the points, shows the achievement (tier) gained
  public Image banner;
  /// All the tiers in this game
  public Tier[] tiers;

  /// <summary>
  /// Slid vertically by ShowScore in step with the shown score.
  /// </summary>
  public RectTransform tierContainer;

  public Color wonTierColor = Color.yellow;
  public Color passedTierColor = Color.white;
  public Color unreachedTierColor = Color.gray;

  /// <summary>
  /// SetRows uses only rows[0] and rows[1].
  /// </summary>
  public GameObject[] rows; // group the players into rows

  /// <summary>
  /// For six players Slots reads index 6, so a full game needs at least seven entries.
  /// </summary>
  public List<ResultPlayer> players;

  public RectTransform playersArea;

  /// <summary>
  /// Starting at int.MinValue means the first ShowScore call always redraws.
  /// </summary>
  int lastScore = int.MinValue;
  int lastShownScore = int.MinValue;
  List<Player> lastPlayers = null;

  NetworkManager netMgr { get { return NetworkManager.one; }}

  protected override void Start () {
    base.Start();
  }

  public override void UpdateFromGameView(GameView gv) {
    if (gv == null) { gv = GameView.one; }
    var gs = gv.gameState;

    if ((gs == null) || ( gs.mode != GameMode.Crisis) || (! gs.gameIsOver)) {
      Open = false;
    } else {
      // A panel that was closed replays the animation when it opens, even if the cached results
      // still match.
      bool startAnimation = ! Open;
      Open = true;

      List<Player> currentPlayers = PlayersToShow(gs);

      int teamScore = 0;
      foreach(Player p in currentPlayers) {
        teamScore += p.score;
      }

      // SequenceEqual compares the lists element by element, so a reordered list also counts as a
      // change.
      if ((lastPlayers == null)
      ||  ( ! lastPlayers.SequenceEqual(currentPlayers))
      ||   (teamScore != lastScore)) {
        startAnimation = true;
        lastScore = teamScore;
        lastPlayers = currentPlayers;
        // We need to assign and animate the display for each players' results
        var playerCount = currentPlayers.Count;
        SetRows(playerCount);
        var unused = UnusedSlots(playerCount);
        foreach(var rp in unused) {
          rp.gameObject.SetActive(false);
        }
        int i = 0;
        foreach(var rp in Slots(playerCount)) {
          rp.portrait.sprite = GemCatalog.PlayerSprite(currentPlayers[i].colorGem);
          rp.points = currentPlayers[i].score;

          // controllerForPlayer is indexed by playerNum, not by the player's position in the list.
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
            // Non-bot players take their name from netGame, matched by playerNum; the name is left
            // blank when there is no net game or no match.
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
          // Crisis results are a team score, so no slot is flagged as the winner.
          rp.winner = false;
          rp.gameObject.SetActive(true);
          i++;
        }

        // Slots were just switched on and off, so the layouts are rebuilt to reflow them.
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

  /// <summary>
  /// Each slot's fade starts 0.1 s after the previous one. The banner is hidden at once and shown
  /// again only when the count-up ends.
  /// </summary>
  IEnumerator DoAnimation() {
    int pos = 0;
    foreach(var rp in Slots(lastPlayers.Count)) {
      rp.Animate(pos * 0.1f);
      pos ++; // Slightly stagger the entrance of succesive canvasgroup fade
    }

    var bannerHideable = banner.GetComponent<Hideable>();
    if (bannerHideable != null) { bannerHideable.Hide(0f); }

    var pointRevealStart = Time.realtimeSinceStartup;
    var timeSoFar = 0.0f;

    // Quadratic ease-out over four real-time seconds. At 2 s, portion = 1 - 0.5 = 0.5, squared
    // 0.25, so 0.75 of the score shows: 30 of a 40-point total.
    while(timeSoFar < 4.0f) {
      float portion = 1.0f - timeSoFar / 4.0f;
      portion = 1.0f - portion*portion; // Easy exponential
      var currentPoints = Mathf.FloorToInt(lastScore *portion);

      ShowScore(currentPoints);

      yield return null; // Wait until the next frame or we could be dead
      // Real time is used, so the count-up runs at the same pace whatever the time scale.
      timeSoFar = Time.realtimeSinceStartup - pointRevealStart;
    }

    // The loop can exit before portion reaches 1, so the exact total is shown last.
    ShowScore(lastScore);
    if (bannerHideable != null) { bannerHideable.Show(); }
  }

  private void ShowScore(int pointsToShow) {
    if (pointsToShow == lastShownScore) { return; }

    lastShownScore = pointsToShow;

    score.text = pointsToShow.ToString();

    bool passedTier = false;
    int currentTier = tiers.Length -1;
    for(; currentTier >= 0; currentTier--) {
      if (passedTier) {
        tiers[currentTier].label.color = passedTierColor;
      } else if ( tiers[currentTier].pointsRequired <= pointsToShow) {
        passedTier = true;
        tiers[currentTier].label.color = wonTierColor;
        banner.sprite = tiers[currentTier].bannerSprite;
      } else {
        tiers[currentTier].label.color = unreachedTierColor;
      }
    }

    float heightPer = 9.5f; // Note these are absolute positions with anchor top center

    // This works out to (points - 20) * 1.9. At 20 points the strip sits at 0, at 30 it moves up
    // 19, and at 0 it moves down 38.
    float h =  (pointsToShow - 20) * heightPer * 2/10;
    tierContainer.anchoredPosition = new Vector2(0, h);
  }

  List<Player> PlayersToShow(GameState gs) {
    return gs.players;
  }

  void SetRows(int playerCount) {
    rows[0].SetActive( playerCount >= 1);
    rows[1].SetActive( playerCount >= 4);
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
        yield return players[1];
        yield return players[2];
        break;
      case 4:
        yield return players[0];
        yield return players[1];
        yield return players[4];
        yield return players[5];
        break;
      case 5:
        yield return players[0];
        yield return players[1];
        yield return players[2];
        yield return players[4];
        yield return players[5];
        break;
      case 6:
        yield return players[0];
        yield return players[1];
        yield return players[2];
        yield return players[4];
        yield return players[5];
        yield return players[6];
        break;
      default:
        foreach(var p in players) { yield return p; }
        break;
    }
  }
  /// <summary>
  /// Yields every entry that Slots does not choose for this count. Slots is lazy, so each Contains
  /// call walks it again.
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
