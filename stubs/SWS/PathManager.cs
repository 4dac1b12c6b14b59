// Stand-in for SWS.PathManager and SWS.WaypointManager (Simple Waypoint System, Rebound Games): a path is its list of waypoint transforms; lengths and points are measured along the straight segments between them.
using UnityEngine;

namespace SWS
{
    public class PathManager : MonoBehaviour
    {
        public Transform[] waypoints = new Transform[0];

        public Vector3[] GetPathPoints(bool local = false)
        {
            var points = new Vector3[waypoints.Length];
            for (int i = 0; i < waypoints.Length; i++)
                points[i] = local ? waypoints[i].localPosition : waypoints[i].position;
            return points;
        }
    }

    public class WaypointManager : MonoBehaviour
    {
        public static float GetPathLength(Vector3[] waypoints)
        {
            float length = 0f;
            for (int i = 1; i < waypoints.Length; i++)
                length += Vector3.Distance(waypoints[i - 1], waypoints[i]);
            return length;
        }

        /// <summary>The point at fraction t (0..1) of the path's length.</summary>
        public static Vector3 GetPoint(Vector3[] gizmoPoints, float t)
        {
            if (gizmoPoints.Length == 0) return Vector3.zero;
            float target = Mathf.Clamp01(t) * GetPathLength(gizmoPoints);
            for (int i = 1; i < gizmoPoints.Length; i++)
            {
                float segment = Vector3.Distance(gizmoPoints[i - 1], gizmoPoints[i]);
                if (target <= segment && segment > 0f) return Vector3.Lerp(gizmoPoints[i - 1], gizmoPoints[i], target / segment);
                target -= segment;
            }
            return gizmoPoints[gizmoPoints.Length - 1];
        }
    }
}
