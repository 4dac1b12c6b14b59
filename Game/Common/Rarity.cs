namespace Common
{
	/// <summary>
	/// RankCardController indexes its backgrounds with (int)rarity - 1.
	/// </summary>
	public enum Rarity
	{
		None = 0,
		Common = 1,
		Rare = 2,
		Epic = 3,
	}
}
