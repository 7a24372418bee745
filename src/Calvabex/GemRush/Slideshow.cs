using UnityEngine;
using UnityEngine.UI;
using System.Collections;

namespace Calvabex.GemRush {
	/// <summary>
	/// Shows the frames one after another on the Image of this object, once, from startFrame; the
	/// last frame stays.
	/// </summary>
	[RequireComponent(typeof(Image))]
	public class Slideshow : MonoBehaviour {
		public Sprite[] frames;
		public float frameTime = 0.05f;

		public void Play(int startFrame = 0) {
			if (!gameObject.activeInHierarchy) return;
			StopAllCoroutines();
			StartCoroutine(DoPlay(startFrame));
		}

		private IEnumerator DoPlay(int startFrame) {
			Image image = GetComponent<Image>();
			for (int i = startFrame; i < frames.Length; i++) {
				image.sprite = frames[i];
				yield return new WaitForSeconds(frameTime);
			}
		}
	}
}
