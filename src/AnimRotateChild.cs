/*
 * Applies the AnimRotate behaviour to the first child transform instead of this object.
 */
using UnityEngine;

public class AnimRotateChild : AnimRotate {
	
  protected override Transform TransformBeingRotated {
    get {
      // Returns the first child, or null when there are no children.
      foreach (Transform t in transform) {
        return t;
      }
      return null;
    }
  }
}
