namespace Common
{
	/// <summary>
	/// One bit per category; Hero, Titan, TotemUnit and DPS are masks for the flag checks of
	/// UnitCategoryEnumUtils.
	/// </summary>
	[System.Flags]
	public enum UnitCategory
	{
		Invoker = 1 << 0,
		Dps = 1 << 1,
		Tank = 1 << 2,
		Support = 1 << 3,
		Healer = 1 << 4,
		TitanDps = 1 << 5,
		TitanTank = 1 << 6,
		TitanSupport = 1 << 7,
		TitanHealer = 1 << 8,
		Tower = 1 << 9,
		Minion = 1 << 10,
		Wall = 1 << 11,
		Mine = 1 << 12,
		Hero = Dps | Tank | Support | Healer,
		Titan = TitanDps | TitanTank | TitanSupport | TitanHealer,
		TotemUnit = Tower | Minion | Wall | Mine,
		DPS = Dps | TitanDps,
	}
}
