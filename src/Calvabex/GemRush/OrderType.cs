namespace Calvabex.GemRush {

    /// <summary>
    /// The kind of an Order. The values are stored in saves and in the server's order logs, so new
    /// values go at the end.
    /// </summary>
    public enum OrderType {
        NewGame,
        SetPlayerSkill,
        DrawCard,
        DrawTile,
        DrawSkill,
        ChooseCard,
        ChooseLocation,
        ChooseRotation,
        ChoosePlayer,
        Build,
        Warp,
        UseRoom,
        UseSkill,
        NameGems,
        ConsiderNames,
        ConsiderCards,
        ConstructWithWarpstone,
        DefaultAction,
        Confirm,
        Cancel,
        AdvanceTutorial,
    }
}
