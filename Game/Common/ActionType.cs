/*
 * Names the kinds of action, from Nothing through projectiles, spawns, teleports, traps and waves.
 */
namespace Common
{
	public enum ActionType
	{
		Nothing,
		GenericPowerup,
		ModifyStats,
		Projectile,
		Spawn,
		Teleport,
		PlaceTrap,
		Wave,
	}
}
