namespace Common
{
	/// <summary>
	/// Unit1..Unit4 are 0..3: the index in PlayerConfig.units, army.heroes[1 + n] and the tier that
	/// unlocks them (SummonerComponent.TierActive).
	/// </summary>
	public enum UnitType
	{
		Unit1 = 0,
		Unit2 = 1,
		Unit3 = 2,
		Unit4 = 3,
		Invoker = 4,
		None = 5,
		Undefined = 6,
	}
}
