namespace InGame.Utils
{
	/// <summary>
	/// The engine callbacks a component acts in, as bit flags: several may be combined.
	/// </summary>
	[System.Flags]
	public enum UnityUpdateEvent
	{
		Update = 1,
		LateUpdate = 2,
		FixedUpdate = 4,
	}
}
