/*
 * Shows one page of online games from a single category as cards cloned from a template. It
 * refreshes from the NetworkManager when enabled, on a timer and when the page changes. Refresh
 * asks FetchGames for currentPage, and the response arrives either in ShowGames or in
 * NetworkError. Both callbacks stamp lastRefreshActivity, so the timer in Update restarts after
 * every answer. The page number and page count in each response overwrite the local paging state,
 * and the navigation methods wrap around within that count.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {
  public class GameListView : MonoBehaviour {

    public NetworkManager netMgr;
    public NetworkManager.GameCategory category;
    public GameInfocard infocardTemplate;
    public Transform infocardArea;
    public Hideable emptyDisplayIndicator;
    public bool refreshWhileLoggedOut;
    public Hideable refreshIndicator;
    public ErrorMessage errorMessage;
    public TMP_Text pageTxt;
    public Hideable pageButtons;

    /// <summary>
    /// Measured in seconds against Time.realtimeSinceStartup, so the game's time scale has no
    /// effect on it.
    /// </summary>
    public float refreshInterval = 20f;
    public int resultsPerPage = 6;

    int currentPage = 0;
    int pageCount = 1;

    /// <summary>
    /// Starting far in the past makes the first eligible Update refresh at once. Clear sets -9999
    /// for the same effect.
    /// </summary>
    float lastRefreshActivity = -999f;

    ////////////// Private & Protected Methods //////////////

    void Start() {
      Clear();
      if (!refreshWhileLoggedOut) {
        // Unless the list refreshes while logged out, starting a session or logging out removes
        // every card and resets the timer.
        netMgr.OnStartSession += (_) => { Clear(); };
        netMgr.OnLogOut += () => { Clear(); };
      }
    }

    void OnEnable() {
      if (netMgr.LoggedIn || refreshWhileLoggedOut) {
        Refresh();
      }
    }

    void Update() {
      // Refresh stamps the time before it sends the request, so a request still waiting for a
      // reply does not start another request each frame.
      if (lastRefreshActivity + refreshInterval < Time.realtimeSinceStartup) {
        if (netMgr.LoggedIn || refreshWhileLoggedOut) {
          Refresh();
        }
      }
    }

    ////////////// Public Methods //////////////

    public void SelectGame(NetGame game) {
      switch (category) {
        case NetworkManager.GameCategory.Active:
          // An active game that has not started opens in the online lobby first, and then it is
          // loaded.
          if (!game.HasStarted()) {
            netMgr.lobby.ShowOnline(game.gameID, false);
          }
          netMgr.LoadNetGame(game, null);
          break;
        case NetworkManager.GameCategory.Joinable:
          netMgr.JoinGame(game.gameID, null, null);
          netMgr.lobby.ShowOnline(game.gameID, false);
          break;
        case NetworkManager.GameCategory.Archived:
          netMgr.LoadNetGame(game, null);
          break;
        default:
          Debug.LogError("Unexpected game list category: " + category, gameObject);
          break;
      }
    }

    public void Refresh() {
      lastRefreshActivity = Time.realtimeSinceStartup;

      if (refreshIndicator != null) {
        refreshIndicator.Show();
      }
      // The page index is zero-based. Results come back through ShowGames on success or through
      // NetworkError on failure.
      netMgr.FetchGames(category, new Pagination(currentPage, resultsPerPage), ShowGames, NetworkError);
    }

    public void NextPage() {
      // Paging wraps around. With a pageCount of 3, NextPage from index 2 goes to 0, and PrevPage
      // from index 0 goes to 2.
      currentPage++;
      if (currentPage >= pageCount) {
        currentPage = 0;
      }
      Refresh();
    }

    public void PrevPage() {
      currentPage--;
      if (currentPage < 0) {
        currentPage = pageCount-1;
      }
      Refresh();
    }
      
    public void FirstPage() {
      currentPage = 0;
      Refresh();
    }

    public void LastPage() {
      currentPage = pageCount-1;
      Refresh();
    }

    public void ShowGames(PageOfNetGame gamePage) {
      // Clear resets the timer, and the next line stamps it again, so a successful reply waits a
      // full interval before the next refresh.
      Clear();

      lastRefreshActivity = Time.realtimeSinceStartup;
      List<NetGame> games = gamePage.data;
      currentPage = gamePage.number;
      pageCount = gamePage.pageCount;

      if (games != null && games.Count > 0) {
        foreach (NetGame game in games) {
          // Date fields are filled in from their strings before the card reads the game.
          game.CopyStringsToDates();
          GameInfocard infocard = Instantiate(infocardTemplate, infocardArea);
          infocard.gameObject.SetActive(true);
          infocard.ShowGame(game, netMgr.OurUserID);
          // Each card sends its clicks back to SelectGame, which acts according to this list's
          // category.
          infocard.onGameClicked += SelectGame;
        }
      } else if (emptyDisplayIndicator != null) {
        emptyDisplayIndicator.Show();
      }

      if (pageTxt != null) {
        // The label is one-based, and a pageCount of 0 still shows a count of 1. For example,
        // index 0 with 0 pages shows "1 / 1".
        pageTxt.text = $"{currentPage+1} / {Mathf.Max(pageCount, 1)}";
      }

      if (pageButtons != null) {
        pageButtons.SetHidden(pageCount <= 1);
      }

      // If the server returns a page past the end, for example number 3 with a pageCount of 2, the
      // list goes back to the first page and fetches again. The pageCount >= 1 check stops a
      // repeated refetch when there are no pages.
      if (currentPage >= pageCount && pageCount >= 1) {
        currentPage = 0;
        Refresh();
      }
    }

    private void Clear() {
      lastRefreshActivity = -9999f;

      if (emptyDisplayIndicator != null) {
        emptyDisplayIndicator.Hide();
      }
      if (refreshIndicator != null) {
        refreshIndicator.Hide();
      }

      foreach (Transform child in infocardArea) {
        Destroy(child.gameObject);
      }

      if (pageTxt != null) {
        pageTxt.text = string.Empty;
      }
    }

    private void NetworkError(Response response) {
      lastRefreshActivity = Time.realtimeSinceStartup;
      if (refreshIndicator != null) {
        refreshIndicator.Hide();
      }

      // A null response is treated as a failure to reach the server.
      if (response == null) {
        errorMessage.ShowMessage("Problem communicating with server");
      } else {
        errorMessage.ShowMessage(response.message);
      }
    }

  }
}
