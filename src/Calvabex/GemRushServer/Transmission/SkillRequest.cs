/*
 * Asks for a skill to be set for the player with playerID.
 */
using System;
using Calvabex.GemRush;

namespace Calvabex.GemRushServer.Transmission {
	[Serializable]
	public class SkillRequest {
		public long playerID;
		public Skill skill;

		public SkillRequest(long playerID, Skill skill) {
			this.playerID = playerID;
			this.skill = skill;
		}
	}
}
