/*
 * On the first start only, a screen whose diagonal is under maxPhoneDiagonalInches turns on the
 * UI.Enlarge preference, and initKey is then saved so that later starts skip this check.
 */
using Calvabex.GemRush;
using UnityEngine;

namespace Calvabex.GemRush {
    public class PhoneInit : MonoBehaviour {
        public string initKey = "PhoneInit";
        public float maxPhoneDiagonalInches = 6f;

        void Start() {
            bool done = PlayerPrefs.GetInt(initKey, 0) != 0;
            if (!done) {
                DoPhoneInit();
            }
        }

        private void DoPhoneInit() {
            if (Screen.dpi > 10f) {
                float width = Screen.width / Screen.dpi;
                float height = Screen.height / Screen.dpi;
                // Comparing squared sizes avoids a square root. For example, 1080×1920 at 420 dpi
                // is 2.57 × 4.57 inches, giving about 27.5 against 36, so enlarge is turned on.
                float sqrSize = width * width + height * height;
                if (sqrSize < maxPhoneDiagonalInches * maxPhoneDiagonalInches) {
                    Pref<bool> pref = PrefManager.Get<bool>("UI.Enlarge");
                    if (pref != null) {
                        pref.Value = true;
                    }
                }
            }
            PlayerPrefs.SetInt(initKey, 1);
        }
    }
}
