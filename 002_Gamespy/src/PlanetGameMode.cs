/// <summary>
/// The ways to play the planets; each has its own planet data and mission status. Campaign stays
/// the lowest value and Count the number of modes.
/// </summary>
public enum PlanetGameMode
{
	Campaign,
	Arcade,
	Tournament,
	Count,

	/// <summary>
	/// The arcade mode, played until death, so its mastery is survival time.
	/// </summary>
	Endurance = Arcade
}
