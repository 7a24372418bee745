/*
 * Provides the base panel that fades its CanvasGroup in or out over transitionTime with LeanTween,
 * blocking clicks and interaction while hidden. It plays the "Panel" sound when SfxManager has
 * that effect. Subclasses override UpdateFromGameView to refresh themselves from the game state.
 */
using UnityEngine;

namespace Calvabex.GemRush
{
	[RequireComponent(typeof(CanvasGroup))]
	public class GamePanel : Hideable
	{
		public bool Open {
			get {
				return !Hidden;
			}
			set {
				// Setting Open forwards to SetHidden with the shared duration and easing.
				this.SetHidden(!value, GamePanel.transitionTime, LeanTweenType.easeInOutQuart);
			}
		}

		protected const float transitionTime = 0.2f;

		protected override void _Show (float time, LeanTweenType ease)
		{
			gameObject.SetActive(true);
			LeanTween.cancel(gameObject);
			var grp = GetComponent<CanvasGroup>();
			// The time and ease arguments are ignored here; the fade always uses transitionTime.
			LeanTween.alphaCanvas(grp, 1f, GamePanel.transitionTime);
			grp.blocksRaycasts = true;
			grp.interactable = true;
			if (this.Hidden)
			{
				this.PlaySound();
			}
		}

		protected override void _Hide (float time, LeanTweenType ease)
		{
			LeanTween.cancel(gameObject);
			var grp = GetComponent<CanvasGroup>();
			LeanTween.alphaCanvas(grp, 0f, GamePanel.transitionTime);
			grp.blocksRaycasts = false;
			grp.interactable = false;
			if (!this.Hidden)
			{
				this.PlaySound();
			}
		}

		protected void PlaySound ()
		{
			if (SfxManager.one != null)
			{
				SoundEffect soundEffect = null;
				if (SfxManager.one.effects.TryGetValue("Panel", out soundEffect))
				{
					soundEffect.PlaySound(1f);
				}
			}
		}

		protected virtual void Awake ()
		{
			// A panel that starts closed is made invisible and inert immediately, with no fade and
			// no sound.
			if (!this.Open)
			{
				var grp = GetComponent<CanvasGroup>();
				grp.alpha = 0;
				grp.blocksRaycasts = false;
				grp.interactable = false;
			}
		}

		public virtual void UpdateFromGameView (GameView gv)
		{
		}

		public virtual void Cancel ()
		{
			GameView.one.Cancel();
		}
	}
}
