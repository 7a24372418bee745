/*
 * Rotates a transform about one local axis toward a queued target angle at a capped speed, and can
 * settle it onto the nearest multiple of a snap angle. RotateBy only adds to a pending amount.
 * Each Update spends up to speed times the frame time on that amount through Step, then uses any
 * budget left to ease toward the snap grid. InstantRotateBy and CurrentRotation write and read the
 * chosen Euler component of TransformBeingRotated, which a subclass may point at another
 * transform.
 */
using UnityEngine;

public class AnimRotate : MonoBehaviour {
  public enum Axis {X, Y, Z};
  public Axis axis = Axis.Z;
  public float speed = 360;
  public float snap;

  /// <summary>
  /// Degrees still to rotate, positive or negative; RotateBy adds to it and Step uses it up.
  /// </summary>
  protected float desiredDelta;

  protected virtual Transform TransformBeingRotated {get{return transform;}}

  public virtual void RotateBy(float degrees) {
    desiredDelta += degrees;
  }

  protected virtual void Update() {
    float maxDelta = speed * Time.deltaTime;
    if (!Mathf.Approximately(desiredDelta, 0)) {
      // Step returns the signed amount it used, so its absolute value comes off this frame's
      // budget. For example, speed 360 at 0.02 s gives 7.2; a pending 5 uses 5 and leaves 2.2 for
      // snapping.
      maxDelta -= Mathf.Abs(Step(maxDelta));
    }
    // Snapping runs only once nothing is pending; a snap of zero or less turns it off.
    if (Mathf.Approximately(desiredDelta, 0) && snap > Mathf.Epsilon) {
      float c = CurrentRotation;
      // For example, snap 90 with a current angle of 100 gives 90.
      float wanted = snap * Mathf.Round(c / snap);
      // If the gap fits in the remaining budget, jump exactly onto the grid; otherwise queue the
      // gap and move by the full budget.
      if (Mathf.Abs(wanted - c) < maxDelta) {
        InstantRotateBy(wanted - c);
      } else {
        desiredDelta = wanted - c;
        Step(maxDelta);
      }
    }
  }

  protected virtual float Step(float maxDelta) {
    // Limits the move to the budget and keeps the pending sign. For example, pending -10 with
    // budget 7.2 moves -7.2 and leaves -2.8.
    float deltaAmount = Mathf.Min(maxDelta, Mathf.Abs(desiredDelta));
    deltaAmount = deltaAmount * Mathf.Sign(desiredDelta);
    desiredDelta -= deltaAmount;
    InstantRotateBy(deltaAmount);
    return deltaAmount;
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
