namespace Common
{
	/// <summary>
	/// None is the default (objects without a player). The numbers are the "team" values of the
	/// Scenes sheet's tower_json and minion_json and of the messages.
	/// </summary>
	public enum PlayerTeam
	{
		None = 0,
		Red = 1,
		Blue = 2,
		Neutral = 3,
	}
}
