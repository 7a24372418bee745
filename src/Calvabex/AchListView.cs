/*
 * Builds a list of achievement views under a container from a template and writes a
 * completed-points over total-points score. By default it lists the manager's achievements in
 * reverse order. It refills on start when definitions already exist, when definitions or a profile
 * load while it is active, and on enable. Each fill first destroys the previous views, then may
 * pad with invisible placeholders so the count fills whole rows of padToMultiple.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Calvabex {
    public class AchListView : MonoBehaviour {
        public AchMgrMono achievements;
        public AchView achViewTemplate;
        public Transform container;
        public TMP_Text scoreText;
        public bool showInvisible;
        public string scoreFormat = "{0} / {1}";
        public bool updateOnEnable = true;
        public bool updateOnLoad = true;
        public int padToMultiple = 1;

        protected virtual IEnumerable<IAchievement> GetAchievements() => achievements.achMgr.AchievementsInReverseOrder();

        public virtual void ClearDisplay() {
            // Placeholders also carry an AchView, so they are removed here along with real
            // entries; other children of the container are left in place.
            foreach (Transform childTransform in container) {
                if (childTransform.GetComponent<AchView>() != null) {
                    Destroy(childTransform.gameObject);
                }
            }
        }

        public virtual void FillDisplay() => FillDisplay(GetAchievements());

        public virtual void FillDisplay(IEnumerable<IAchievement> achsToShow) {
            ClearDisplay();
            int numShown = 0;
            int numCompletedPoints = 0;
            int numTotalPoints = 0;
            if (achsToShow != null) {
                // Points include achievements that are not shown, so hidden ones still count
                // toward both score totals.
                foreach (IAchievement ach in achsToShow) {
                    if (showInvisible || ach.Visible) {
                        InstantiateAchView(ach);
                        ++numShown;
                    }
                    int v = ach.Value;
                    numTotalPoints += v;
                    if (ach.Complete) {
                        numCompletedPoints += v;
                    }
                }
            }
            if (padToMultiple > 1) {
                // With padToMultiple 4 and 6 views shown, two placeholders are added to reach 8.
                for(; numShown % padToMultiple != 0; ++numShown) {
                    InstantiatePlaceholder();
                }
            }
            if (scoreText != null) {
                scoreText.text = string.Format(scoreFormat, numCompletedPoints, numTotalPoints);
            }
        }

        protected virtual AchView InstantiateAchView(IAchievement ach) {
            AchView newAchView = Instantiate(achViewTemplate, container);
            newAchView.ShowAchievement(ach);
            // Names the GameObject after the name in the achievement's current Description.
            newAchView.gameObject.name = ach.Description.name;
            newAchView.gameObject.SetActive(true);
            return newAchView;
        }

        protected virtual GameObject InstantiatePlaceholder() {
            var placeholderGo = new GameObject("Placeholder");
            placeholderGo.transform.SetParent(container, false);
            // Placeholders are placed first among the siblings, ahead of the real views.
            placeholderGo.transform.SetAsFirstSibling();
            var image = placeholderGo.AddComponent<Image>();
            image.color = Color.clear;
            placeholderGo.AddComponent<AchView>();
            placeholderGo.SetActive(true);
            return placeholderGo;
        }

        protected virtual void Start() {
            if (achievements != null && achievements.achMgr != null) {
                achievements.achMgr.OnDefinitionsLoaded += UponDataLoad;
                achievements.achMgr.OnProfileLoaded += UponDataLoad;
                // A list that starts before definitions exist stays empty until the
                // OnDefinitionsLoaded callback fills it.
                if (achievements.achMgr.Count > 0 && updateOnLoad) {
                    FillDisplay();
                }
            }
        }

        /// <summary>
        /// Inactive lists skip updates; OnEnable refreshes them when shown, if they have a manager.
        /// </summary>
        protected virtual void UponDataLoad() {
            if (gameObject.activeInHierarchy && updateOnLoad) {
                FillDisplay();
            }
        }

        protected virtual void OnEnable() {
            if (updateOnEnable && achievements != null && achievements.achMgr != null) {
                FillDisplay();
            }
        }
    }
}
