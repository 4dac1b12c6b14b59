/*
 * Lets a bonus be won by holding the area around it. Each Update counts eligible units near it,
 * and if all belong to one team the shared control value moves toward that team: up for Red and
 * down for any other team. When its magnitude reaches controlTime, the bonus activates for a
 * custodian picked among those units. The control value and the custodian id round-trip through
 * the bonusState values.
 */
using Messages;
using System;
using System.Linq;

namespace Common
{
	/// <summary>
	/// Bonus: driven by the control. A team able to control the bonus for a certain amount of time claims the bonus.
	/// </summary>
	public class ControlBonus : BonusComponent
	{
		/// <summary>
		/// currentControl is signed, so progress toward one team must be undone before the other
		/// can gain.
		/// </summary>
		private float radius, controlTime, currentControl;
		private GameObject custodian;

		public ControlBonus(GameObject gameObject, Simulation simulation, float radius, float controlTime) : base(simulation, gameObject)
		{
			this.radius = radius;
			this.controlTime = controlTime;

			this.currentControl = 0;
		}

		public float ControlTime { get { return controlTime; } }
		public float CurrentControl { get { return currentControl; } }

		public GameObject Custodian { get { return custodian; } }

		protected override void SetStateImpl (Messages.GameObjectState s)
		{
			s.bonusState.value1 = currentControl;
			// -1 stands for no custodian, and GetStateImpl maps negative values back to null.
			s.bonusState.value2 = custodian == null ? -1 : custodian.gameObjectId;
		}

		protected override void GetStateImpl (Messages.GameObjectState s)
		{
			currentControl = s.bonusState.value1;
			custodian = s.bonusState.value2 < 0 ? null : simulation.GetObjectById((int)s.bonusState.value2);
		}

		/// <summary>
		/// Eligible objects are live Unit objects of a real team, in the bonus lane or a common
		/// zone, and strictly closer than radius along x.
		/// </summary>
		public bool CanControl(GameObject o)
		{
			return o.type == GameObjectType.Unit
			&& o.team != PlayerTeam.None
			&& (o.LivingComponent == null || o.LivingComponent.health > 0)
			&& (o.lane == this.gameObject.lane 
			|| GameUtils.CommonZone (simulation.globals, this.gameObject.posx, o.posx) 
			|| o.commonZone || this.gameObject.commonZone)
			&& Math.Abs(o.posx - this.gameObject.posx) < radius;
		}

		public override void Update (float deltaTime)
		{
			if (claimed) {
				custodian = null;
				return;
			}

			// A custodian that has left range or died is dropped before counting.
			if (custodian != null && !CanControl(custodian)) {
				custodian = null;
			}

			var knightsInRange = simulation.GetObjects().Where(o => CanControl(o));
			int count = 0;
			PlayerTeam team = PlayerTeam.None;
			foreach (var knight in knightsInRange) {
				// Units from two teams set count to -1: the point is contested, so control and
				// custodian stay unchanged.
				if (team == PlayerTeam.None || knight.team == team) {
					team = knight.team;
					count++;
				}
				else {
					count = -1;
					break;
				}
			}

			if (count > 0) {
				// Example: with controlTime 5, Red alone for 5 s claims the bonus; if Red reached
				// 3 first, Blue alone needs 8 s to reach -5.
				currentControl += team == PlayerTeam.Red ? deltaTime : -deltaTime;
				// Ranks units by x offset times SpeedFactor. Units at least the bonus's own
				// Stats.radius ahead come first, nearer ones ahead are pushed back by 3 * radius,
				// and those at or behind it by 5 * radius.
				custodian = knightsInRange.OrderBy (o => {
					// Select closest forward, then closest back.
					float dist = (o.posx - gameObject.posx) * GameUtils.SpeedFactor (gameObject);
					if (dist >= gameObject.Stats.radius)
						return dist;
					else if (dist > 0)
						return dist + radius * 3;
					else return -dist + radius * 5;
				}).FirstOrDefault ();

				if (Math.Abs (currentControl) >= controlTime)
					Activate (custodian);
			} else if (count == 0) {
				custodian = null;
			}

		}
	}
}
