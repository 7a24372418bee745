using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex.GemRush {
    public class LoadFadeOut : HideGroup {

        public float delayBeforeHiding = 0.05f; // How long to wait before initiating the fade out

        ////////////// Private & Protected Methods //////////////
        protected override void Start() {
            // Does not call base.Start.
            StartCoroutine(HideAfterDelay(delayBeforeHiding));
        }

        // Wait a short time then hide, then wait a longer time and shut down
        protected IEnumerator HideAfterDelay(float delay) {
            // The first wait uses real time, so it runs even when timeScale is zero; the second
            // uses scaled time.
            yield return new WaitForSecondsRealtime(delay);
            Hide();
            // Allows the fade, which takes defaultTime, plus five seconds before deactivating.
            yield return new WaitForSeconds(defaultTime + 5f);
            gameObject.SetActive(false);
        }
    }
}
