namespace Lanes
{
	/// <summary>
	/// Which picture of a unit to show. Each value but Avatar3 picks the sprite with its suffix
	/// ("_avatar_button", "_avatar_card" ...) from the unit's avatar sheet; Avatar3 picks the
	/// sprite named exactly after the prefab.
	/// </summary>
	public enum Avatar
	{
		Button,
		Card,
		Card_Long,
		Circle,
		Hud,
		Versus,
		Avatar3
	}
}
