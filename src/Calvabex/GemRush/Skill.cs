namespace Calvabex.GemRush {
	/// <summary>
	/// The twenty skills are 1 to 20. Unassigned (not yet drawn, the random choice) is 0, the
	/// value of a player that has chosen nothing.
	/// </summary>
	public enum Skill {
		Unassigned = 0,
		Conjuration = 1,
		Evocation,
		Excavation,
		Prestidigitation,
		Specialization,
		Transmutation,
		Ostentation,
		Caffeination,
		Improvisation,
		Preservation,
		Oblation,
		Harmonization,
		Decoration,
		Duplication,
		Contemplation,
		Concentration,
		Preparation,
		Permeation,
		Purification,
		Divination = 20,
		None = 21,
	}
}
