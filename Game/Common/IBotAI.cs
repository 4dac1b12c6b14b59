using Messages;

namespace Common
{
	/// <summary>
	/// A bot's decision maker: called once per simulation frame, returns the command to play now or
	/// null to do nothing.
	/// </summary>
	public interface IBotAI
	{
		PlayerCommand Evaluate(Simulation simulation);
	}
}
