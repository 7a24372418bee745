using UnityEngine;

namespace Calvabex.GemRush {
  /// <summary>
  /// The title screen, shown at launch and by MainMenu.ToTitle; its quit button ends the application.
  /// </summary>
  public class TitleScreen : HideActive {
    public static TitleScreen one;

    public TitleScreen() {
      one = this;
    }

    public void Quit() {
      Application.Quit();
    }
  }
}
