namespace Common
{
	/// <summary>
	/// Heal.PowerType compares by number, so these match its None, Active, Automatic.
	/// </summary>
	public enum PowerType
	{
		None = 0,
		Active = 1,
		Automatic = 2,
	}
}
