/*
 * Counts up: each noted amount is added to progress, while a loaded amount replaces it. With
 * capProgress set, the total stops at the highest tier's requirement.
 */
using System;

namespace Calvabex {
    public class AchTicker : AchBase {
        protected bool capProgress;

        public AchTicker(string code, int requiredProgress, Options options, bool capProgress = false) : base(code, options) {
            RequiredProgress = requiredProgress;
            this.capProgress = capProgress;
        }

        public override int Progress { get; protected set; }

        public override int RequiredProgress { get; protected set; }

        protected override void DoNoteProgress(int amount) {
            // With a cap of 10 and Progress 8, noting 3 gives 11, which is clamped to 10 when
            // capped.
            Progress += amount;
            ClampProgress();
        }

        protected override void DoLoadProgress(int amount) {
            Progress = amount;
            ClampProgress();
        }

        protected virtual void ClampProgress() {
            if (capProgress) {
                Progress = Math.Min(Progress, this.HighestTier().RequiredProgress);
            }
        }
    }
}
