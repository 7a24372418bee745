/*
 * Spins a transform about one local axis at a constant rate. Each frame it adds degreesPerSec
 * times the frame time to the chosen local Euler angle. TransformBeingRotated is virtual, so a
 * subclass can choose another target, and CurrentRotation reports that axis's angle.
 */
using UnityEngine;

public class ContinuousRotate : MonoBehaviour {
  public enum Axis {X, Y, Z};
  public Axis axis = Axis.Z;
  public float degreesPerSec = 360;

  protected virtual Transform TransformBeingRotated {get{return transform;}}

  protected virtual void Update() {
    // Scaling by frame time keeps the speed the same at any frame rate; a negative rate turns the
    // other way.
    InstantRotateBy(degreesPerSec * Time.deltaTime);
  }

  public virtual void InstantRotateBy(float degrees) {
    Vector3 euler = TransformBeingRotated.localEulerAngles;
    switch(axis) {
    case Axis.X:
      euler.x += degrees;
      break;
    case Axis.Y:
      euler.y += degrees;
      break;
    case Axis.Z:
      euler.z += degrees;
      break;
    default:
      Debug.LogError("Unrecognized axis: " + axis, gameObject);
      break;
    }
    TransformBeingRotated.localEulerAngles = euler;
  }

  public virtual float CurrentRotation {
    get {
      switch(axis) {
      case Axis.X:
        return TransformBeingRotated.localEulerAngles.x;
      case Axis.Y:
        return TransformBeingRotated.localEulerAngles.y;
      case Axis.Z:
        return TransformBeingRotated.localEulerAngles.z;
      default:
        Debug.LogError("Unrecognized axis: " + axis, gameObject);
        return 0;
      }
    }
  }
}
