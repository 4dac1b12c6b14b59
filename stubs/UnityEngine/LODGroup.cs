// Stand-in for UnityEngine.LODGroup and LOD (Unity engine): a group holds the levels of detail set on it; no level is chosen by distance.
namespace UnityEngine
{
    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public Renderer[] renderers;

        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
        }
    }

    public class LODGroup : Component
    {
        private LOD[] lods = new LOD[0];

        public int lodCount { get { return lods.Length; } }

        public LOD[] GetLODs() { return (LOD[])lods.Clone(); }

        public void SetLODs(LOD[] levels) { lods = levels == null ? new LOD[0] : (LOD[])levels.Clone(); }
    }
}
