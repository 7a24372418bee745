/*
 * Shows a message in a window that fades in, stays for waitTime, then fades out, all timed in real
 * time so it runs while game time is paused.
 */
using System.Collections;
using UnityEngine;
using TMPro;

namespace Calvabex.GemRush {
	public class ErrorMessage : MonoBehaviour {
		public TextMeshProUGUI text;
		public Hideable window;
		public float fadeInTime;
		public float waitTime;
		public float fadeOutTime;
		
		private float startTime;

		private void Start() {
			window.Hide(0f);
		}
		
		public void ShowMessage(string message) {
			text.text = message;
			// Stopping the running sequence restarts the timing, so a new message gets its full
			// wait instead of what was left of the previous one.
			StopAllCoroutines();
			StartCoroutine(ShowAndHide());
		}
		
		private IEnumerator ShowAndHide() {
			window.Hide(0f);
			yield return null;	// Hide calls return to active, so need to wait a frame
			window.Show(fadeInTime);
			yield return new WaitForSecondsRealtime(fadeInTime + waitTime);
			if (!window.Hidden) {
				window.Hide(fadeOutTime);
			}
		}
		
		public void Dismiss() {
			StopAllCoroutines();
			window.Hide(fadeOutTime);
		}
	}
}
