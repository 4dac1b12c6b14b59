namespace Common
{
	/// <summary>
	/// Values carried in development messages. EndMatchResult names the result a "DevelopmentEndMatch"
	/// asks for, sent as its name: Win for the player's team, Draft for a draw, Lose for the enemy.
	/// </summary>
	public static class MessageType
	{
		public enum EndMatchResult
		{
			Win,
			Lose,
			Draft,
		}
	}
}
