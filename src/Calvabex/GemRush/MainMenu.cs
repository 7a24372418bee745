/*
 * Main menu panel that sends the player to offline, online, tutorial or title flows. Creating an
 * offline game first shows loadLocalPanel when a local save exists. ConfirmCreateOfflineGame is
 * the path that goes straight to a new offline lobby. Online actions need a login and report "Log
 * in first" through errorMessage otherwise.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Calvabex.GemRushServer.Transmission;

namespace Calvabex.GemRush {
  public class MainMenu : HideActive {

    public NetworkManager netMgr;
    public Lobby lobby;
    public TitleScreen title;
    public ErrorMessage errorMessage;
    public Hideable loadLocalPanel;
    public Hideable joinByCodePanel;
    public TMP_InputField codeToJoin;

    ////////////// Properties //////////////

    protected GameView gv { get { return GameView.one; } }

    ////////////// Private & Protected Methodds //////////////

    private void OnEnable() {
      // Each panel is activated and then hidden instantly with a zero duration, so it starts
      // closed every time the menu is enabled.
      if (loadLocalPanel != null) {
        loadLocalPanel.gameObject.SetActive(true);
        loadLocalPanel.Hide(0);
      }
      if (joinByCodePanel != null) {
        joinByCodePanel.gameObject.SetActive(true);
        joinByCodePanel.Hide(0);
      }
    }

    ////////////// Public Methdods //////////////

    public void CreateOfflineGame() {
      if (gv.IsLocalSaveDataAvailable()) {
        loadLocalPanel.Show();
      } else {
        ConfirmCreateOfflineGame();
      }
    }

    public void ConfirmCreateOfflineGame() {
      lobby.ShowNewOffline();
      Hide();
    }

    public void ContinueOfflineGame() {
      // The menu and lobby are hidden only if loading succeeds. Failures are reported through the
      // errorMessage passed in.
      if (gv.LoadLocalSave(errorMessage)) {
        Hide();
        lobby.Hide();
      }
    }

    public void CreateOnlineGame() {
      if (netMgr.LoggedIn) {
        lobby.ShowNewOnline();
        Hide();
      } else {
        errorMessage.ShowMessage("Log in first");
      }
    }

    public void JoinByCode() {
      if (!netMgr.LoggedIn) {
        errorMessage.ShowMessage("Log in first");
        return;
      }
      // The typed code is sent as it is, and the result comes back through the two callbacks.
      netMgr.JoinByCode(codeToJoin.text, UponJoinByCodeSuccess, UponJoinByCodeFailure);
    }

    private void UponJoinByCodeSuccess(NetGame game) {
      // Only the input is cleared here, so a successful join leaves the next code entry empty.
      codeToJoin.text = string.Empty;
    }

    private void UponJoinByCodeFailure(Response response) {
      // A missing response or an empty message falls back to a generic server message.
      if (response == null || response.message == null || response.message == string.Empty) {
        errorMessage.ShowMessage("Problem communicating with server");
      } else {
        errorMessage.ShowMessage(response.message);
      }
    }

    public void PlayTutorial() {
      gv.StartTutorial();
      Hide();
    }

    public void ToTitle() {
      Hide();
      title.Show();
    }

    void Update() {
      // Escape works as a back button from the menu to the title screen.
      if (Input.GetKeyDown(KeyCode.Escape)) {
        ToTitle();
      }
    }
  }
}
