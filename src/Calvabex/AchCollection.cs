/*
 * Defines an achievement whose progress is the number of listed sub-achievements that are
 * complete. Those members are looked up by code in achMgr each time Progress is read. It stores no
 * progress of its own, so noting or loading progress only rechecks completeness, and there is
 * nothing of its own to restore on load. Enumerating it resolves each code to the manager's
 * achievement in list order, which lets a view list the members directly.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex {
    public class AchCollection : AchBase, IEnumerable<IAchievement>, IDerivativeAchievement {

        protected List<string> subAchievements;

        public AchCollection(string code, int requiredProgress, List<string> subAchievements, Options options) : base(code, options) {
            RequiredProgress = requiredProgress;
            this.subAchievements = subAchievements;
        }

        public virtual IEnumerable<string> SubCodes => subAchievements;

        /// <summary>
        /// Progress towards the completion of the collection
        /// </summary>
        public override int Progress {
            // Counts complete members: with codes a, b and c where only a and c are complete,
            // Progress is 2.
            get {
                int numComplete = 0;
                foreach (string subCode in subAchievements) {
                    if (achMgr[subCode].Complete) {
                        ++numComplete;
                    }
                }
                return numComplete;
            }
            protected set { }
        }

        public override int RequiredProgress { get; protected set; }

        public override void NoteProgress(int amount = 1) {
            CheckCompleteness();
        }

        /// <summary>
        /// Nothing changes, this achievement's state is determined by the members
        /// </summary>
        protected override void DoNoteProgress(int amount) {}
        /// <summary>
        /// Nothing changes, this achievement's state is determined by the members
        /// </summary>
        protected override void DoLoadProgress(int amount) {}

        public IEnumerator<IAchievement> Collection() {
            foreach (string achCode in subAchievements) {
                yield return achMgr[achCode];
            }
        }

        public IEnumerator<IAchievement> GetEnumerator() => Collection();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        /// <summary>
        /// After the base checks, adds one line for each member code the manager cannot resolve;
        /// the member check is skipped when achMgr is null.
        /// </summary>
        public override string CheckReferences() {
            string problems = base.CheckReferences();
            if (achMgr != null) {
                foreach (string subCode in subAchievements) {
                    if (achMgr[subCode] == null) {
                        problems += $"{Code} has bad ref: {subCode}\n";
                    }
                }
            }
            return problems;
        }
    }
}
