/*
 * Rotates a transform in fixed steps at a constant speed, but only while the client has control.
 * Button calls add to a pending angle and track a quarter-turn index, and Update consumes the
 * pending angle frame by frame. Update also keeps the controls visible only while the client has
 * control or a bot loop runs.
 */
using UnityEngine;
using System;

namespace Calvabex.GemRush {
public class RoomRotationControl : MonoBehaviour {
	public float rotationStep = 90.0f;
	public float rotateSpeed = 90.0f;
	public Transform rotatingObject;
	public int rotationDir;
	public float desiredRotationDelta;
	public SoundEffect rotateSound;
	public GameObject[] controls;
	public Action onDone;

	public void RotateCW() {
		if (GameView.one.ClientHasControl) {
			// Adding 3 mod 4 steps the index back by one without going negative, so 0 becomes 3.
			rotationDir = (rotationDir + 3) % 4;
			desiredRotationDelta -= rotationStep;
			if (rotateSound != null) {
				rotateSound.PlaySound();
			}
		}
	}
	public void RotateCCW() {
		if (GameView.one.ClientHasControl) {
			rotationDir = (rotationDir + 1) % 4;
			desiredRotationDelta += rotationStep;
			if (rotateSound != null) {
				rotateSound.PlaySound();
			}
		}
	}
	public void Done() {
		if (GameView.one.ClientHasControl && onDone != null) {
			onDone();
		}
	}
	private void Update() {
		if (!Mathf.Approximately(desiredRotationDelta, 0)) {
			Vector3 euler = rotatingObject.localEulerAngles;
			float rotZ = euler.z;
			float angAmt = Mathf.Min(rotateSpeed*Time.deltaTime, Mathf.Abs(desiredRotationDelta));
			angAmt *= Mathf.Sign(desiredRotationDelta);
			
			rotZ += angAmt;
			desiredRotationDelta -= angAmt;
			
			euler.z = rotZ;
			rotatingObject.localEulerAngles = euler;
		}
		
		bool active = GameView.one.ClientHasControl || GameView.one.botLoop;
		foreach (GameObject c in controls) {
			c.SetActive(active);
		}
	}
}

}
