using System;
using System.Collections.Generic;
using System.Linq;
using Messages;

namespace Common
{
	/// <summary>
	/// Which objects an influence reaches. The area is centred distance ahead of pos (ahead is the
	/// sign of the attacker's speed; a still object faces the other side) and spans radius to each
	/// side, as HintViewer draws it.
	/// </summary>
	public static class InfluenceHelper
	{
		/// <summary>
		/// Objects of the influence's side and units that the area reaches, in object order; Sort
		/// and PotentialTarget order them from the nearest, count keeps the first ones. A given
		/// target comes first whatever the range; ids in exclude are skipped.
		/// </summary>
		public static IEnumerable<GameObject> Affected(Simulation simulation, GameObject gameObject, PlayerTeam team, float pos, int lane, float attackerSpeed, Influence influence, GameObject target = null, IEnumerable<int> exclude = null)
		{
			float radius = influence.radius;
			float distance = influence.distance;
			if ((influence.flags & InfluenceFlags.RegularAttackRange) != 0 && gameObject != null)
				AttackComponent.AttackRange(gameObject, out radius, out distance);

			float center = pos + Direction(team, attackerSpeed) * distance;
			bool all = (influence.flags & InfluenceFlags.All) != 0;
			bool bothLanes = influence.type == InfluenceType.BothLanesArea;
			bool sameLaneOnly = (influence.flags & (InfluenceFlags.ForceSameLane | InfluenceFlags.ForceSameLaneValue)) != 0;
			// ForceSameLane keeps to the attacker's own lane, ForceSameLaneValue to the lane given.
			int ruleLane = (influence.flags & InfluenceFlags.ForceSameLaneValue) == 0 && (influence.flags & InfluenceFlags.ForceSameLane) != 0 && gameObject != null ? gameObject.lane : lane;
			var excluded = exclude == null ? new HashSet<int>() : new HashSet<int>(exclude);

			var reached = simulation.GetObjects().Where(o =>
				!excluded.Contains(o.gameObjectId) &&
				SideRule(influence.side, team, o) &&
				Alive(o) &&
				RangeRule(all, radius, center, o) &&
				LaneRule(simulation.globals, ruleLane, bothLanes, pos, o, false, sameLaneOnly)).ToList();

			var result = reached.Where(o =>
				(o.type & influence.units) != 0 &&
				((influence.flags & InfluenceFlags.AffectOnlyChildren) == 0 || (gameObject != null && o.parentId == gameObject.gameObjectId)));

			// Nothing beyond the nearest blocker is reached.
			if (influence.block != GameObjectType.None)
			{
				var blocker = reached.Where(o => (o.type & influence.block) != 0).OrderBy(o => ClosestRule(o, pos)).FirstOrDefault();
				if (blocker != null)
				{
					float limit = ClosestRule(blocker, pos);
					result = result.Where(o => ClosestRule(o, pos) <= limit);
				}
			}

			if ((influence.flags & InfluenceFlags.Sort) != 0 || influence.type == InfluenceType.PotentialTarget)
				result = result.OrderBy(o => ClosestRule(o, pos));

			var list = result.ToList();
			if (target != null && !excluded.Contains(target.gameObjectId) && SideRule(influence.side, team, target) && Alive(target) && (target.type & influence.units) != 0)
			{
				list.Remove(target);
				list.Insert(0, target);
			}

			if (influence.count > 0 && list.Count > influence.count)
				list.RemoveRange(influence.count, list.Count - influence.count);

			return list;
		}

		/// <summary>
		/// The object of the influence's side and units, on a lane it reaches, nearest by
		/// distanceRule from the object; range is not checked. Null when there is none.
		/// </summary>
		public static GameObject FindClosestTarget(Simulation simulation, Influence influence, GameObject gameObject, Func<GameObject, float, float> distanceRule)
		{
			bool bothLanes = influence.type == InfluenceType.BothLanesArea;
			bool sameLaneOnly = (influence.flags & (InfluenceFlags.ForceSameLane | InfluenceFlags.ForceSameLaneValue)) != 0;
			return simulation.GetObjects()
				.Where(o => o != gameObject &&
					SideRule(influence.side, gameObject.team, o) &&
					Alive(o) &&
					(o.type & influence.units) != 0 &&
					LaneRule(simulation.globals, gameObject.lane, bothLanes, gameObject.posx, o, false, sameLaneOnly))
				.OrderBy(o => distanceRule(o, gameObject.posx))
				.FirstOrDefault();
		}

		/// <summary>
		/// Distance from posx to the near edge of the object.
		/// </summary>
		public static float Distance(GameObject o, float posx)
		{
			return Math.Abs(o.posx - posx) - o.Stats.radius;
		}

		/// <summary>
		/// The key regular attacks pick their target by: the nearest edge wins.
		/// </summary>
		public static float ClosestRule(GameObject o, float posx)
		{
			return Distance(o, posx);
		}

		/// <summary>
		/// Regular attacks: a living object with a body. Pickups, control zones and mines are not
		/// attacked.
		/// </summary>
		public static bool CanTarget(GameObject from, GameObject o)
		{
			if ((o.type & (GameObjectType.Pickup | GameObjectType.ControlBonus | GameObjectType.Mine)) != 0)
				return false;
			return o != from && Alive(o);
		}

		/// <summary>
		/// With all, the whole lane; otherwise the object's body must touch [center - radius,
		/// center + radius].
		/// </summary>
		public static bool RangeRule(bool all, float radius, float center, GameObject o)
		{
			return all || Math.Abs(o.posx - center) <= radius + o.Stats.radius;
		}

		/// <summary>
		/// The object is on the lane, or anywhere with anyLane or bothLanes. Unless sameLaneOnly, an
		/// object in the common zone at the same lane end as posx is reached from either lane.
		/// </summary>
		public static bool LaneRule(Globals globals, int lane, bool bothLanes, float posx, GameObject o, bool anyLane, bool sameLaneOnly)
		{
			if (anyLane || bothLanes || o.lane == lane)
				return true;
			if (sameLaneOnly)
				return false;
			return o.commonZone || GameUtils.CommonZone(globals, posx, o.posx);
		}

		static bool SideRule(InfluenceSide side, PlayerTeam team, GameObject o)
		{
			return side != InfluenceSide.Enemy || o.team != team;
		}

		static bool Alive(GameObject o)
		{
			return o.LivingComponent == null || o.health > 0;
		}

		static int Direction(PlayerTeam team, float attackerSpeed)
		{
			int sign = Math.Sign(attackerSpeed);
			if (sign != 0)
				return sign;
			// Red starts at the negative end, so it faces +x.
			return team == PlayerTeam.Blue ? -1 : 1;
		}
	}
}
