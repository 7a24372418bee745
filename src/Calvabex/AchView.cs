/*
 * Shows one achievement's current description, progress and completion in whichever text fields
 * and marker are assigned. ShowAchievement keeps the achievement and fills the view; a null
 * achievement clears it instead.
 */
using TMPro;
using UnityEngine;

namespace Calvabex {
    /// <summary>
    /// Shows one achievement: name, body, progress (when the achievement shows it) and whether it
    /// is complete. Every part is optional.
    /// </summary>
    public class AchView : MonoBehaviour {
        public TMP_Text nameText;
        public TMP_Text bodyText;
        public TMP_Text progressText;
        public Hideable ifComplete;
        /// <summary>
        /// Receives the capped progress as {0} and the requirement as {1}.
        /// </summary>
        public string progressFormat = "{0} / {1}";

        protected IAchievement ach;

        public virtual void ShowAchievement(IAchievement ach) {
            this.ach = ach;
            FillDisplay(ach);
        }

        protected virtual void FillDisplay(IAchievement achToShow) {
            if (achToShow == null) {
                ClearDisplay();
                return;
            }
            // Description gives the completed, available or unavailable text, following the
            // achievement's state.
            AchDesc desc = achToShow.Description;
            if (nameText != null) {
                nameText.text = desc.name;
            }
            if (bodyText != null) {
                bodyText.text = desc.body;
            }
            if (progressText != null) {
                // Progress is capped at the requirement: 12 of 10 shows "10 / 10". An achievement
                // with hidden progress shows empty text.
                progressText.text = achToShow.ProgressVisible
                    ? string.Format(progressFormat, System.Math.Min(achToShow.Progress, achToShow.RequiredProgress), achToShow.RequiredProgress)
                    : string.Empty;
            }
            if (ifComplete != null) {
                ifComplete.SetVisible(achToShow.Complete);
            }
        }

        public virtual void ClearDisplay() {
            // Empties every assigned text and hides the completion marker, matching a null
            // achievement.
            foreach (TMP_Text text in new[] {nameText, bodyText, progressText}) {
                if (text != null) {
                    text.text = string.Empty;
                }
            }
            if (ifComplete != null) {
                ifComplete.Hide();
            }
        }
    }
}
