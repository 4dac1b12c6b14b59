/*
 * Makes a bonus object get taken by the nearest Unit-type object that comes within radius, in its
 * lane or a common zone, optionally only one of a given team. Once claimed, each Update moves it
 * onto the claimer's position and lane, so the bonus travels with that unit.
 */
using System;
using System.Linq;
using Messages;

namespace Common
{
	/// <summary>
	/// Bonus: A point to pick up by a units that passes near by it.
	/// </summary>
	public class Pickup : BonusComponent
	{
		private float radius;
		private PlayerTeam team;

		/// <summary>
		/// PlayerTeam.None, the default, lets a unit of any team pick it up.
		/// </summary>
		public Pickup (GameObject gameObject, Simulation simulation, float radius, PlayerTeam team = PlayerTeam.None) : base(simulation, gameObject)
		{
			this.radius = radius;
			this.team = team;
		}

		private void Follow(GameObject claimer)
		{
			gameObject.posx = claimer.posx;
			gameObject.lane = claimer.lane;
		}

		public override void Update (float deltaTime)
		{
			if (!claimed) {
				float posx = this.gameObject.posx;
				int lane = this.gameObject.lane;
				// Distance is measured along x only, and the nearest qualifying unit wins.
				var closestEnemy = simulation.GetObjects().Where(o => o.type == GameObjectType.Unit
						&& (team == PlayerTeam.None || o.team == team)
						&& (o.lane == lane || GameUtils.CommonZone (simulation.globals, posx, o.posx))
						&& Math.Abs(o.posx - posx) < radius)
					.OrderBy(o => Math.Abs(o.posx - posx)).FirstOrDefault();
				if (closestEnemy != null) {
					// Moving onto the claimer before Activate places the bonus at the claimer's
					// position at the moment of claiming.
					Follow (closestEnemy);
					Activate (closestEnemy);
				}
			} else {
				var custodian = simulation.GetObjectById (claimerId);
				// If the claimer no longer exists, the bonus stays where it was last moved.
				if (custodian != null) {
					Follow (custodian);
	            }
			}
		}
	}
}
