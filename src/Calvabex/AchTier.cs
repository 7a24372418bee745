using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Calvabex {
    /// <summary>
    /// A threshold on a base achievement's progress; it stores no progress of its own and only
    /// tracks whether it is complete.
    /// </summary>
    public class AchTier : IAchievement, IDerivativeAchievement {
        public event Action<IAchievement> OnCompleted;

        protected string _code;
        protected bool _complete;
        protected int _value;
        protected AchDesc? _compDesc;
        protected AchDesc? _availDesc;
        protected AchDesc? _unavailDesc;

        /// <summary>
        /// A null desc makes the tier fall back to the base achievement's available description.
        /// </summary>
        public AchTier(string code, IAchievement baseAch, int requiredProgress, int value, AchDesc? desc) {
            _code = code;
            BaseAch = baseAch;
            _value = value;
            RequiredProgress = requiredProgress;
            _availDesc = desc;
        }

        public AchTier(string code, IAchievement baseAch, int requiredProgress, AchBase.Options options) : this(code, baseAch, requiredProgress, options.value, options.availDesc) {
            _compDesc = options.compDesc;
            _unavailDesc = options.unavailDesc;
        }

        /// <summary>
        /// The achievement this tier is derived from.
        /// </summary>
        public virtual IAchievement BaseAch { get; protected set; }

        public virtual IEnumerable<string> SubCodes {
            get { yield return BaseAch.Code; }
        }

        /// <summary>
        /// Unique identifier of this tier.
        /// </summary>
        public virtual string Code {
            get => _code;
            protected set => _code = value;
        }

        /// <summary>
        /// Progress towards the completion of the tier.
        /// </summary>
        public virtual int Progress => BaseAch.Progress;

        public virtual int RequiredProgress { get; protected set; }

        public virtual bool ProgressVisible => BaseAch.ProgressVisible;

        /// <summary>
        /// Amount is ignored; completion is re-read from the base achievement's progress.
        /// </summary>
        public virtual void NoteProgress(int amount = 1) {
            CheckCompleteness();
        }

        /// <summary>
        /// Loaded amounts are ignored for the same reason; only completion is recomputed.
        /// </summary>
        public virtual void LoadProgress(int amount, bool takeHigher = false) {
            CheckCompleteness();
        }

        /// <summary>
        /// With base progress 10, a tier needing 10 is complete and one needing 11 is not.
        /// </summary>
        public virtual void CheckCompleteness() {
            Complete = Progress >= RequiredProgress;
        }

        /// <summary>
        /// Tiers themselves are not available directly from the AchievementManager.
        /// To get all the tiers for an achievement see IAchievementExtensions.AllTiers
        /// for a particular achievement's tiers see IAchievement.Tiers.
        /// </summary>
        public List<IAchievement> Tiers => null;

        /// <summary>
        /// Tiers are not hidden, but they don't appear in the achievement manager either.
        /// </summary>
        public virtual bool Visible => false;

        /// <summary>
        /// When a Tier is not completed then the user can see
        /// that it is not complete. When it is complete the tier
        /// can be discovered by completing the base achievement.
        /// </summary>
        public virtual bool Available => BaseAch.Available;

        /// <summary>
        /// Backing field for Complete property.
        /// </summary>
        public virtual bool Complete {
            get => _complete;
            protected set {
                // Fires OnCompleted only on the change to complete, so repeated checks do not
                // announce twice; going back to incomplete fires nothing.
                if (_complete != value) {
                    _complete = value;
                    if (_complete) {
                        OnCompleted?.Invoke(this);
                    }
                }
            }
        }

        /// <summary>
        /// Backing field for Value property.
        /// Note: can only be set by subclasses.
        /// </summary>
        public virtual int Value {
            get => _value;
            protected set => _value = value;
        }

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

        /// <summary>
        /// Without its own completed or unavailable text, a tier shows its available description.
        /// </summary>
        public virtual AchDesc CompletedDescription {
            get {
                if (_compDesc.HasValue) {
                    return _compDesc.Value;
                }
                return AvailableDescription;
            }
        }

        /// <summary>
        /// Falls back to the base achievement's available description when none was given.
        /// </summary>
        public virtual AchDesc AvailableDescription => _availDesc ?? BaseAch.AvailableDescription;

        public virtual AchDesc UnavailableDescription {
            get {
                if (_unavailDesc.HasValue) {
                    return _unavailDesc.Value;
                }
                return AvailableDescription;
            }
        }

        public virtual string CheckReferences() {
            return (BaseAch == null) ? $"Tier {Code} has null base\n" : string.Empty;
        }
    }
}
