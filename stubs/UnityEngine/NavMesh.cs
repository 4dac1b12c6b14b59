// Stand-in for UnityEngine.NavMesh / NavMeshHit / NavMeshObstacle (Unity engine navigation): there is no navigation mesh, so no ray meets its edge; an obstacle holds its shape and carves nothing.
namespace UnityEngine
{
    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public bool hit { get; set; }
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;

        /// <summary>No mesh edges: the line is never blocked; hit is the end point.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            hit = new NavMeshHit { position = targetPosition, distance = Vector3.Distance(sourcePosition, targetPosition) };
            return false;
        }
    }

    public class NavMeshObstacle : Behaviour
    {
        public float radius = 0.5f;
        public float height = 2f;
        public Vector3 center { get; set; }
        public bool carving { get; set; }
    }
}
