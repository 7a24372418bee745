/// <summary>
/// Who controls a player: undefined, a local or remote human, or one of four bot levels with
/// negative values.
/// </summary>
public enum PlayerControlType {
	Undefined = 0,
	LocalHuman = 1,
	RemoteHuman = 2,
	BotNeophyte = -990,
	BotApprentice = -980,
	BotJourneyman = -970,
	BotAdept = -960,
}
