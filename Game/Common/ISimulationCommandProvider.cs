namespace Common
{
	/// <summary>
	/// Marks a source of player commands for the simulation; GetCommand itself is declared on
	/// LanePlayer.
	/// </summary>
	public interface ISimulationCommandProvider
	{
	}
}
