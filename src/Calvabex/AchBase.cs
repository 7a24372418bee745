using System;
using System.Collections.Generic;

namespace Calvabex {
    /// <summary>
    /// Common part of the achievements the manager lists: code, options, tiers and the completion
    /// check. Subclasses decide how noted and loaded amounts change Progress.
    /// </summary>
    public abstract class AchBase : IAchievement {
        /// <summary>
        /// What a definition sets besides code and requirement.
        /// </summary>
        [Serializable]
        public class Options {
            public int value;
            public bool visible = true;
            public bool available = true;
            public bool progressVisible = true;
            public AchDesc? availDesc;
            public AchDesc? compDesc;
            public AchDesc? unavailDesc;
        }

        public event Action<IAchievement> OnCompleted;

        protected Options options;
        protected bool _complete;

        /// <summary>
        /// Set by the manager when the definition is added to it.
        /// </summary>
        public AchievementManager achMgr;

        protected AchBase(string code, Options options) {
            Code = code;
            this.options = options;
        }

        public string Code { get; }

        public abstract int Progress { get; protected set; }

        public abstract int RequiredProgress { get; protected set; }

        /// <summary>
        /// Tiers in ascending order of requirement, added by the manager.
        /// </summary>
        public List<IAchievement> Tiers { get; } = new List<IAchievement>();

        public virtual bool Visible => options.visible;

        public virtual bool Available => options.available;

        public virtual bool ProgressVisible => options.progressVisible;

        public virtual int Value => options.value;

        public virtual bool Complete {
            get => _complete;
            protected set {
                if (_complete != value) {
                    _complete = value;
                    if (_complete) {
                        OnCompleted?.Invoke(this);
                    }
                }
            }
        }

        public virtual void NoteProgress(int amount = 1) {
            DoNoteProgress(amount);
            CheckCompleteness();
        }

        public virtual void LoadProgress(int amount, bool takeHigher = false) {
            DoLoadProgress(takeHigher ? Math.Max(Progress, amount) : amount);
            CheckCompleteness();
        }

        protected abstract void DoNoteProgress(int amount);

        protected abstract void DoLoadProgress(int amount);

        /// <summary>
        /// The tiers follow their base: each re-reads the base's progress.
        /// </summary>
        public virtual void CheckCompleteness() {
            Complete = Progress >= RequiredProgress;
            foreach (IAchievement tier in Tiers) {
                tier.NoteProgress();
            }
        }

        public virtual string CheckReferences() => string.Empty;

        public virtual AchDesc Description {
            get {
                if (Complete) {
                    return CompletedDescription;
                }
                if (Available) {
                    return AvailableDescription;
                }
                return UnavailableDescription;
            }
        }

        public virtual AchDesc CompletedDescription => options.compDesc ?? AvailableDescription;

        public virtual AchDesc AvailableDescription => options.availDesc.GetValueOrDefault();

        public virtual AchDesc UnavailableDescription => options.unavailDesc ?? AvailableDescription;
    }
}
