/*
 * Tracks a best-so-far score: a noted value replaces progress only when it is higher, while a
 * loaded value is taken as it is.
 */
using System;
using UnityEngine;

namespace Calvabex {
    public class AchHigh : AchBase {
        protected bool capProgress;

        public AchHigh(string code, int requiredProgress, Options options, bool capProgress = false) : base(code, options) {
            RequiredProgress = requiredProgress;
            this.capProgress = capProgress;
        }

        public override int Progress { get; protected set; }

        public override int RequiredProgress { get; protected set; }

        protected override void DoNoteProgress(int amount) {
            // With Progress 7, noting 5 keeps 7 and noting 9 gives 9.
            Progress = Math.Max(Progress, amount);
            ClampProgress();
        }

        protected override void DoLoadProgress(int amount) {
            Progress = amount;
            ClampProgress();
        }

        protected virtual void ClampProgress() {
            // When capped, progress never exceeds the highest tier's requirement.
            if (capProgress) {
                Progress = Math.Min(Progress, this.HighestTier().RequiredProgress);
            }
        }
    }
}
