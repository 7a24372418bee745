namespace Calvabex.GemRush {

    /// <summary>
    /// Why an order was refused (GameView.ReportIllegalOrder gives each one's message). The values
    /// travel in the server's OrderReport, so new values go at the end.
    /// </summary>
    public enum OrderLegality {
        Legal,
        WrongPhase,
        Subsequence,
        SubsequenceType,
        WrongMode,
        UnrecognizedOrder,
        ProcessingFailure,
        GameOver,
        TooManyChoices,
        TooFewChoices,
        DuplicateChoice,
        CardMissing,
        WrongCardCount, // deprecated
        WrongNameCount, // deprecated
        NoRoom,
        TileUnspecified,
        NoDoor,
        NeedReverseDoor,
        AlreadyBuilt,
        Tunnel,
        InvalidTarget,
        MustBeEmpty,
        MustHavePlayer,
        MustHaveAbility,
        GemsInsufficient,
        IrrelevantCard,
        MovementInsufficient,
        NoPath,
        SkillPassive,
        SkillAlreadyUsed,
    }
}
