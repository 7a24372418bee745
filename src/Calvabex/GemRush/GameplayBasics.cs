/*
 * Adds nothing to HideGroup and only gives this panel its own type.
 */
using UnityEngine;

namespace Calvabex.GemRush
{
  public class GameplayBasics : HideGroup
  {
  }
}
