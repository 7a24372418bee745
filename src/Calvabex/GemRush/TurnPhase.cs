namespace Calvabex.GemRush {

    /// <summary>
    /// The phases of a turn, in the order they come. Every phase of the player's own turn comes
    /// before FinishingOrders (Subsequence.Warp compares them).
    /// </summary>
    public enum TurnPhase {
        SetupMap,
        Skill,
        Discard,
        Move,
        Build,
        Enter,
        FinishingOrders,
        Burn,
    }
}
