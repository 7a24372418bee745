namespace Calvabex.GemRush {

    /// <summary>
    /// Rush is every dwarf for themself, up to a target score; Crisis is the whole team against
    /// 25 turns.
    /// </summary>
    public enum GameMode {
        Rush,
        Crisis,
    }
}
