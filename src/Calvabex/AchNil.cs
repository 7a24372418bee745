/*
 * Null-object achievement with fixed values: it is invisible, unavailable and never complete, is
 * worth nothing, requires 1 progress with 0 made, and ignores progress calls.
 */
using System;
using System.Collections.Generic;

namespace Calvabex {
    public class AchNil : IAchievement {
        /// <summary>
        /// One shared instance, though the public constructor still allows others to be made.
        /// </summary>
        public static readonly AchNil one = new AchNil();

        private static readonly AchDesc desc = new AchDesc("Nil", "If you're reading this, something went wrong", string.Empty);

        static AchNil() {
            // Gives the shared instance's OnCompleted a no-op subscriber; nothing in this class
            // raises the event.
            one.OnCompleted += delegate {};
        }

        public AchNil() {
        }

        public string Code => "nil";

        public bool Visible => false;

        public bool Available => false;

        public bool Complete => false;

        public int Value => 0;

        public int Progress => 0;

        public int RequiredProgress => 1;

        public bool ProgressVisible => false;

        public List<IAchievement> Tiers => null;

        public AchDesc Description => desc;
        public AchDesc CompletedDescription => desc;
        public AchDesc AvailableDescription => desc;
        public AchDesc UnavailableDescription => desc;

        public void NoteProgress(int amount = 1) {}

        public void LoadProgress(int amount, bool takeHigher = false) {}

        public event Action<IAchievement> OnCompleted;

        public string CheckReferences() => string.Empty;
    }
}
