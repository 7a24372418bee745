/*
 * Contract for a store that loads, saves and resets achievement progress for a profile; loading
 * reports back through a callback with a string-keyed integer map, or through an optional failure
 * callback with a message.
 */
using System;
using System.Collections.Generic;

namespace Calvabex {
	public interface IAchLoader {
		int Priority { get; }
		void LoadData(IAchProfile profile, Action<IAchLoader, IAchProfile, IDictionary<string, int>> callback, Action<IAchLoader, IAchProfile, string> failureCallback = null);
		void SaveAll(IAchProfile profile, IEnumerable<IAchievement> achievements);
		void ResetProfile(IAchProfile profile);
		void LinkToAchievementManager(AchievementManager achMgr);
	}
}
