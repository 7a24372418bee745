namespace Calvabex.GemRush {
  /// <summary>
  /// The in-game menu that the "UIMenu" button toggles; GameView takes no input while it shows.
  /// </summary>
  public class PauseMenu : HideActive {
  }
}
