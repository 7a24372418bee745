/*
 * Describes one achievement: code, visibility, availability and completion flags, progress against
 * a required amount, optional tiers, descriptions per state, methods to add or load progress, and
 * an event raised on completion.
 */
using System;
using System.Collections.Generic;

namespace Calvabex {
	public interface IAchievement {
		string Code { get; }
		bool Visible { get; }
		bool Available { get; }
		bool Complete { get; }
		int Value { get; }
		int Progress { get; }
		int RequiredProgress { get; }
		bool ProgressVisible { get; }
		List<IAchievement> Tiers { get; }
		AchDesc Description { get; }
		AchDesc CompletedDescription { get; }
		AchDesc AvailableDescription { get; }
		AchDesc UnavailableDescription { get; }
		void NoteProgress(int amount = 1);
		void LoadProgress(int amount, bool takeHigher = false);
		string CheckReferences();
		event Action<IAchievement> OnCompleted;
	}
}
