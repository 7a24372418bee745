using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calvabex {
    /// <summary>
    /// Holds the achievement definitions and the current profile's progress. Definitions come from
    /// text, one per line (blank lines and lines starting with # are skipped):
    /// kind [flags] | code | required | value | name | description | base or member codes
    /// Kinds: high (keeps the best amount noted), ticker (adds up the amounts), collection (counts
    /// its complete members, the space-separated codes of the last cell), tier (a higher
    /// requirement on the base achievement named in the last cell; tiers follow their base in
    /// ascending order). Flags: hidden, noprogress, cap (progress stops at the highest tier).
    /// </summary>
    public class AchievementManager : IEnumerable<IAchievement> {
        public event Action<string> OnError;
        public event Action<IAchievement> OnAchievementCompleted;
        public event Action<IAchievement> OnAchievementProgressed;
        public event Action OnDefinitionsLoaded;
        public event Action OnProfileLoaded;

        protected List<IAchievement> achievements = new List<IAchievement>();
        protected Dictionary<string, IAchievement> byCode = new Dictionary<string, IAchievement>();
        protected List<IAchLoader> loaders = new List<IAchLoader>();
        // The loaders the current profile still waits for; once all have answered, the merged
        // progress is saved to every loader.
        protected HashSet<IAchLoader> awaitedLoaders = new HashSet<IAchLoader>();

        public AchievementManager() {
            DefaultProfile = new AchProfile("Default");
            Profile = DefaultProfile;
        }

        public IAchProfile Profile { get; protected set; }

        public IAchProfile DefaultProfile { get; protected set; }

        public int Count => achievements.Count;

        /// <summary>
        /// Null for an unknown code; tiers are reached through their base's Tiers.
        /// </summary>
        public IAchievement this[string code] {
            get {
                IAchievement ach;
                return byCode.TryGetValue(code, out ach) ? ach : null;
            }
        }

        public IEnumerator<IAchievement> GetEnumerator() => achievements.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public IEnumerable<IAchievement> AchievementsInReverseOrder() {
            for (int i = achievements.Count - 1; i >= 0; --i) {
                yield return achievements[i];
            }
        }

        public void RegisterLoader(IAchLoader loader) {
            loaders.Add(loader);
        }

        /// <summary>
        /// Adds the definitions and returns the problems found, one per line; good lines load
        /// anyway. The current profile's progress is then loaded for them.
        /// </summary>
        public string LoadDefinitionsFromString(string text) {
            string problems = string.Empty;
            foreach (string rawLine in text.Split('\n')) {
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith("#")) {
                    continue;
                }
                try {
                    AddDefinition(line);
                } catch (FormatException e) {
                    problems += $"{e.Message}: {line}\n";
                }
            }
            // A definition with a bad reference is dropped, so the rest can be used safely.
            foreach (IAchievement ach in achievements.ToList()) {
                string refProblems = ach.CheckReferences();
                if (refProblems.Length > 0) {
                    problems += refProblems;
                    achievements.Remove(ach);
                    byCode.Remove(ach.Code);
                }
            }
            OnDefinitionsLoaded?.Invoke();
            LoadProfile(Profile);
            return problems;
        }

        protected virtual void AddDefinition(string line) {
            string[] cells = line.Split('|').Select(c => c.Trim()).ToArray();
            if (cells.Length < 6) {
                throw new FormatException("Too few cells");
            }
            string[] kindAndFlags = cells[0].Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries);
            string code = cells[1];
            int required = int.Parse(cells[2]);
            var options = new AchBase.Options {
                value = int.Parse(cells[3]),
                visible = !kindAndFlags.Contains("hidden"),
                progressVisible = !kindAndFlags.Contains("noprogress"),
                availDesc = new AchDesc(cells[4], cells[5], string.Empty),
            };
            bool cap = kindAndFlags.Contains("cap");
            string[] refs = cells.Length > 6 ? cells[6].Split(new[] {' '}, StringSplitOptions.RemoveEmptyEntries) : new string[0];
            if (code.Length == 0 || byCode.ContainsKey(code)) {
                throw new FormatException("Missing or repeated code");
            }
            IAchievement ach;
            switch (kindAndFlags.Length > 0 ? kindAndFlags[0] : string.Empty) {
                case "high":
                    ach = new AchHigh(code, required, options, cap);
                    break;
                case "ticker":
                    ach = new AchTicker(code, required, options, cap);
                    break;
                case "collection":
                    ach = new AchCollection(code, required, refs.ToList(), options);
                    break;
                case "tier":
                    IAchievement baseAch = refs.Length == 1 ? this[refs[0]] : null;
                    if (baseAch == null || baseAch.Tiers == null) {
                        throw new FormatException("Tier needs one defined base");
                    }
                    var tier = new AchTier(code, baseAch, required, options);
                    tier.OnCompleted += RaiseCompleted;
                    baseAch.Tiers.Add(tier);
                    return;
                default:
                    throw new FormatException("Unknown kind");
            }
            ((AchBase)ach).achMgr = this;
            ach.OnCompleted += RaiseCompleted;
            achievements.Add(ach);
            byCode[code] = ach;
        }

        protected void RaiseCompleted(IAchievement ach) {
            OnAchievementCompleted?.Invoke(ach);
        }

        /// <summary>
        /// Makes the profile current and asks every registered loader for its progress, highest
        /// priority first; each answer keeps the higher of the held and loaded values. A different
        /// profile starts from zero. Loading raises no progress events. Once every loader has
        /// answered or failed, the merged progress goes to every loader's SaveAll.
        /// </summary>
        public void LoadProfile(IAchProfile profile) {
            if (profile.Name != Profile.Name || profile.AccountID != Profile.AccountID) {
                foreach (IAchievement ach in achievements.Where(a => !(a is IDerivativeAchievement))) {
                    ach.Reset();
                }
                RecheckDerivatives(achievements);
            }
            Profile = profile;
            if (Count == 0) {
                return;
            }
            awaitedLoaders = new HashSet<IAchLoader>(loaders);
            foreach (IAchLoader loader in loaders.OrderByDescending(l => l.Priority).ToList()) {
                loader.LoadData(profile, UponProfileData, UponProfileDataFailed);
            }
        }

        protected virtual void UponProfileData(IAchLoader loader, IAchProfile profile, IDictionary<string, int> progress) {
            // An answer that arrives after another profile was chosen is dropped.
            if (profile != Profile) {
                return;
            }
            foreach (KeyValuePair<string, int> pair in progress) {
                IAchievement ach = this[pair.Key];
                if (ach != null && !(ach is IDerivativeAchievement)) {
                    ach.LoadProgress(pair.Value, true);
                }
            }
            RecheckDerivatives(achievements);
            OnProfileLoaded?.Invoke();
            UponLoaderAnswered(loader, profile);
        }

        /// <summary>
        /// An empty or null reason means the loader doesn't serve this profile.
        /// </summary>
        protected virtual void UponProfileDataFailed(IAchLoader loader, IAchProfile profile, string reason) {
            if (!string.IsNullOrEmpty(reason)) {
                OnError?.Invoke(reason);
            }
            UponLoaderAnswered(loader, profile);
        }

        /// <summary>
        /// Saving only after the last answer keeps a quick loader's values from overwriting a
        /// slower loader's higher ones before they are read.
        /// </summary>
        protected virtual void UponLoaderAnswered(IAchLoader loader, IAchProfile profile) {
            if (profile != Profile || !awaitedLoaders.Remove(loader) || awaitedLoaders.Count > 0) {
                return;
            }
            foreach (IAchLoader saver in loaders.OrderByDescending(l => l.Priority).ToList()) {
                saver.SaveAll(profile, achievements);
            }
        }

        /// <summary>
        /// Notes progress on the achievement with the code; a change is announced, and the
        /// achievements derived from it are checked again.
        /// </summary>
        public void NoteProgress(string code, int amount) {
            IAchievement ach = this[code];
            if (ach == null) {
                OnError?.Invoke("Unknown achievement: " + code);
                return;
            }
            NoteProgress(ach, amount);
        }

        /// <summary>
        /// A collection's progress is read from its members, so it has changed already when a
        /// member's completion changes.
        /// </summary>
        protected virtual void NoteProgress(IAchievement ach, int amount, bool changed = false) {
            int before = ach.Progress;
            bool wasComplete = ach.Complete;
            ach.NoteProgress(amount);
            if (changed || ach.Progress != before) {
                OnAchievementProgressed?.Invoke(ach);
            }
            if (ach.Complete != wasComplete) {
                foreach (IAchievement derived in achievements.Where(a => a is IDerivativeAchievement d && d.DependsOn(ach)).ToList()) {
                    NoteProgress(derived, 0, true);
                }
            }
        }

        protected virtual void RecheckDerivatives(IEnumerable<IAchievement> achs) {
            foreach (IAchievement ach in achs.OfType<IDerivativeAchievement>()) {
                ach.NoteProgress(0);
            }
        }
    }
}
