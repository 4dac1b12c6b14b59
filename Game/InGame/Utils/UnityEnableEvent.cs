namespace InGame.Utils
{
	/// <summary>
	/// The engine callbacks in which a component acts once it is switched on, as bit flags: several
	/// may be combined.
	/// </summary>
	[System.Flags]
	public enum UnityEnableEvent
	{
		Awake = 1,
		Start = 2,
		OnStart = Start,
		OnEnable = 4,
	}
}
