namespace InGame.Utils
{
	/// <summary>
	/// Every engine callback of a component a flag stands for, as bit flags: several may be
	/// combined. The update callbacks keep the bits of UnityUpdateEvent.
	/// </summary>
	[System.Flags]
	public enum UnityGameObjectEvent
	{
		Update = (int)UnityUpdateEvent.Update,
		LateUpdate = (int)UnityUpdateEvent.LateUpdate,
		FixedUpdate = (int)UnityUpdateEvent.FixedUpdate,
		Awake = 8,
		Start = 16,
		OnEnable = 32,
	}
}
