using UnityEngine;

namespace Calvabex.GemRush {
  // Holds an available resolution and knows how to display it on UI
  public class ResolutionSelector : SelectorItem<Resolution> {
    public override string GenerateLabel() {
      Resolution res = Value;
      // For example 1920 by 1080 shows "1920x1080".
      return string.Format("{0}x{1}", res.width, res.height);
    }
  }

}
