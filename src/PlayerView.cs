using UnityEngine;
using Calvabex.GemRushServer.Transmission;
using UnityEngine.UI;

///
/// Displays a representation of a Player
public class PlayerView : MonoBehaviour {

  /// Portrait of this Player
  public Image portrait;

  
}
