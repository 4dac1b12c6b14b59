namespace Common
{
	/// <summary>
	/// Marks what a bot can be built from (see the Bot constructor taking a LanePlayer); the members
	/// it reads are declared on LanePlayer.
	/// </summary>
	public interface IBotData
	{
	}
}
