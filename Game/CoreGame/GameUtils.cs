using System.Linq;
using UnityEngine;

namespace CoreGame
{
	/// <summary>
	/// The battle view's side of the geometry: where a simulation position stands in the level, and
	/// which Unity object shows a simulation object. The level is laid out for the red team; a blue
	/// player sees it turned half round the level's centre, so each player's side is on the same
	/// side of the screen.
	/// </summary>
	public class GameUtils
	{
		static Common.PlayerTeam playerTeam = Common.PlayerTeam.None;
		static Vector3[][] lanes;

		public static Common.PlayerTeam GetPlayerTeam()
		{
			return playerTeam;
		}

		public static void SetPlayerTeam(Common.PlayerTeam team)
		{
			playerTeam = team;
		}

		/// <summary>
		/// A battle's simulation is being built: the views bound to the previous one are forgotten and
		/// the lanes are read again from the scene's waypoint paths, in the order of their names.
		/// </summary>
		public static void OnStartGame()
		{
			ModelConnection.Clear();
			lanes = ReadLanes();
		}

		static Vector3[][] ReadLanes()
		{
			return Object.FindObjectsOfType<SWS.PathManager>()
				.OrderBy(path => path.name)
				.Select(path => path.GetPathPoints(false))
				.ToArray();
		}

		/// <summary>
		/// The world position of a simulation position on a lane: the point at the same fraction of
		/// the lane's path, turned half round for a blue player.
		/// </summary>
		public static Vector3 GetPosition(Common.Globals globals, float posx, int lane)
		{
			if (lanes == null || lanes.Length == 0)
				lanes = ReadLanes();

			if (lane < 0 || lane >= lanes.Length) {
				Debug.LogError(string.Format("GameUtils.GetPosition: no path for lane {0} in the scene", lane));
				return Vector3.zero;
			}

			Vector3 position = SWS.WaypointManager.GetPoint(lanes[lane], Common.GameUtils.GetNormalizedPosition(globals, posx));

			if (playerTeam == Common.PlayerTeam.Blue)
				position = new Vector3(-position.x, position.y, -position.z);

			return position;
		}

		/// <summary>
		/// World units per simulation unit: the first lane's path length over the simulation's lane
		/// length. 1 while the scene has no lanes.
		/// </summary>
		public static float GetUnitScale(Common.Globals globals)
		{
			if (lanes == null || lanes.Length == 0)
				lanes = ReadLanes();
			if (lanes.Length == 0 || globals.laneLength <= 0f)
				return 1f;

			float length = 0f;
			for (int i = 1; i < lanes[0].Length; i++)
				length += Vector3.Distance(lanes[0][i - 1], lanes[0][i]);
			return length > 0f ? length / globals.laneLength : 1f;
		}

		/// <summary>
		/// A tower stands on the ground under its lane position.
		/// </summary>
		public static Vector3 SnapTower(Vector3 position)
		{
			return new Vector3(position.x, 0f, position.z);
		}

		/// <summary>
		/// The Unity object bound to the simulation object with this id, active or not, or null.
		/// </summary>
		public static GameObject FindUnityGameObject(int gameObjectId)
		{
			ModelConnection connection = ModelConnection.Find(gameObjectId);
			return connection ? connection.gameObject : null;
		}
	}
}
