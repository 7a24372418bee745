namespace Calvabex.GemRush {

    /// <summary>
    /// Set-up options of a NewGame order. They share bits 4-7 with the lobby's GameFlags, so
    /// Normal has to be 0: the lobby ORs the dropdown's mode into SkillModeNormal.
    /// </summary>
    [System.Flags]
    public enum GameSetupFlags {
        SkillModeNormal = 0x00, // each player draws a random skill
        SkillModeNone = 0x10,   // nobody has a skill
        SkillModeSame = 0x20,   // everybody gets the same random skill
        SkillModeCustom = 0x30, // skills come from SetPlayerSkill orders; Unassigned draws one
        SkillModeMask = 0xF0,
    }
}
