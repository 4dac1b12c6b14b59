namespace Common
{
	/// <summary>
	/// Bit flags: influences and GetObjectsByType test them with &amp;. Pickup, ControlBonus and
	/// BreakBonus must equal ContentParser.BonusTypes (16, 32, 64).
	/// </summary>
	[System.Flags]
	public enum GameObjectType
	{
		None = 0,
		Invoker = 1 << 0,
		Unit = 1 << 1,
		Minion = 1 << 2,
		Tower = 1 << 3,
		Pickup = 1 << 4,
		ControlBonus = 1 << 5,
		BreakBonus = 1 << 6,
		Mine = 1 << 7,
		Wall = 1 << 8,
		Item = 1 << 9,
		Bonus = Pickup | ControlBonus | BreakBonus,
		All = Invoker | Unit | Minion | Tower | Bonus | Mine | Wall | Item,
	}
}
