/*
 * Animates one player's final result: after a delay it shows the portrait, counts the score up
 * from zero over one second of real time, then shows the banner only for a winner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace Calvabex.GemRush {
	public class ResultPlayer : MonoBehaviour {
		public Image portrait;
		public TMP_Text score;
		public TMP_Text playerName;
		public Hideable banner;
		public Hideable portraitArea;
		public bool winner;
		public int points;
		
		/// <summary>
		/// Starts at int.MinValue so the first ShowScore call always writes the text.
		/// </summary>
		private int lastShownScore = int.MinValue;
		
		public void Animate(float delay) {
			StartCoroutine(DoAnimation(delay));
		}
		
		private IEnumerator DoAnimation(float delay) {
			banner.Hide(0);
			portraitArea.Hide(0);
			ShowScore(0);
			yield return new WaitForSecondsRealtime(delay);
			portraitArea.Show();
			float pointRevealStart = Time.realtimeSinceStartup;
			float pointTweenTime = 1f;
			float timeSoFar = 0f;
			while (timeSoFar < pointTweenTime) {
				// Earn points faster at the start, slower at the end
				float earnedFraction = 1f - timeSoFar/pointTweenTime;
				earnedFraction = 1f - earnedFraction*earnedFraction;
				int tempScore = Mathf.FloorToInt(points * earnedFraction);
				ShowScore(tempScore);
				yield return null;
				timeSoFar = Time.realtimeSinceStartup - pointRevealStart;
			}
			// The loop ends before the fraction reaches 1, so the exact total is set here.
			ShowScore(points);
			banner.SetVisible(winner);
		}
		
		private void ShowScore(int pointsToShow) {
			if (pointsToShow == lastShownScore) {
				return;
			}
			lastShownScore = pointsToShow;
			score.text = pointsToShow.ToString();
		}
	}
}
