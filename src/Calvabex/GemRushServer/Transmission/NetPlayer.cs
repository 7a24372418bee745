/*
 * Describes a player seat; flags pack a Hide bit and a skill in bits 8 to 15.
 */
namespace Calvabex.GemRushServer.Transmission {
	
	[System.Serializable]
	public class NetPlayer {

		public enum Flags {
			None		=	0,
			Hide		=	1 << 0,
			SkillMask	=	0xff00,
			SkillMaskOffset = 8,
		}

	  public const long deletedUserID = -10;

	  public long playerID;
	  public long userID;
	  public int playerNum;
	  public string name;
	  public Flags flags;
	  public int timeBank;

	public NetPlayer() {}

	public GemRush.Skill PreferredSkill() {
		// Flags 0x301 give skill 3.
		return (GemRush.Skill)((int)flags >> (int)Flags.SkillMaskOffset);
	}
	}
}
