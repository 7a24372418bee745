/*
 * Extends the single-achievement view with tier and collection sections. For a tiered achievement
 * it shows a completed-of-total count and the full tier list. Its main fields show the tier from
 * FirstIncompleteTier, or HighestTier when that returns null. For a collection it fills a nested
 * list with the members. Every optional reference is null-checked, so a layout may leave any
 * section out.
 */
using TMPro;
using UnityEngine;

namespace Calvabex {
    public class AchDetailView : AchView {
        public Hideable ifTiers;
        public TMP_Text tiersComplete;
        public AchListView tierList;

        public Hideable ifCollection;
        public AchListView collectionList;

        public string tiersFormat = "{0} of {1}";

        protected override void FillDisplay(IAchievement achToShow) {
            // Works from ach; with none held, the whole view is cleared, including the extra
            // sections.
            if (ach == null) {
                ClearDisplay();
                return;
            }
            IAchievement shownAch = ach;
            bool hasTiers = ach.Tiers != null && ach.Tiers.Count > 0;
            if (ifTiers != null) {
                ifTiers.SetVisible(hasTiers);
            }
            if (hasTiers) {
                // The base achievement counts as a tier, so with two tiers and NumCompleteTiers
                // returning 1 the default format shows "1 of 3".
                int numTiers = ach.Tiers.Count + 1; // include base
                int numComplete = ach.NumCompleteTiers();
                IAchievement nextTier = ach.FirstIncompleteTier();
                if (nextTier == null) {
                    nextTier = ach.HighestTier();
                }
                if (tiersComplete != null) {
                    tiersComplete.text = string.Format(tiersFormat, numComplete, numTiers);
                }
                if (nextTier != null) {
                    shownAch = nextTier;
                }
                if (tierList != null) {
                    tierList.FillDisplay(ach.AllTiers());
                }
            }
            base.FillDisplay(shownAch);

            // For anything that is not a collection the member list is cleared, so it never keeps
            // members of a previously shown collection.
            AchCollection collectionAch = ach as AchCollection;
            if (ifCollection != null) {
                ifCollection.SetHidden(collectionAch == null);
            }
            if (collectionAch == null) {
                if (collectionList != null) {
                    collectionList.ClearDisplay();
                }
            } else if (collectionList != null) {
                collectionList.FillDisplay(collectionAch);
            }
        }

        public override void ClearDisplay() {
            base.ClearDisplay();
            if (ifTiers != null) {
                ifTiers.Hide();
            }
            if (tiersComplete != null) {
                tiersComplete.text = string.Empty;
            }
            if (tierList != null) {
                tierList.ClearDisplay();
            }
            if (ifCollection != null) {
                ifCollection.Hide();
            }
            if (collectionList != null) {
                collectionList.ClearDisplay();
            }
        }
    }
}
