// Stand-in for UnityEngine.Renderer and its kinds (Unity engine): hold their materials, meshes and flags; draw nothing.
namespace UnityEngine
{
    public class Renderer : Component
    {
        private Material[] shared = new Material[0];
        private bool instanced;

        public bool enabled = true;
        public int sortingOrder;
        public string sortingLayerName = "Default";
        /// <summary>
        /// Unity computes this from the drawn geometry; here it is a plain field that stays at its
        /// default until assigned.
        /// </summary>
        public Bounds bounds;

        /// <summary>Nothing is drawn, so nothing is ever visible to a camera.</summary>
        public bool isVisible { get { return false; } }

        public Material sharedMaterial
        {
            get { return shared.Length > 0 ? shared[0] : null; }
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])shared.Clone(); }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = false; }
        }

        // As in Unity, reading material gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; instanced = true; }
        }

        public Material[] materials
        {
            get { Instance(); return sharedMaterials; }
            set { shared = value == null ? new Material[0] : (Material[])value.Clone(); instanced = true; }
        }

        internal override Object MemberwiseCloneObject()
        {
            var copy = (Renderer)base.MemberwiseCloneObject();
            copy.shared = (Material[])shared.Clone();
            return copy;
        }

        private void Instance()
        {
            if (instanced) return;
            for (int i = 0; i < shared.Length; i++)
                if (shared[i] != null) shared[i] = new Material(shared[i]) { name = shared[i].name + " (Instance)" };
            instanced = true;
        }
    }

    public class MeshRenderer : Renderer { }

    public class ParticleSystemRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
    }

    public class TrailRenderer : Renderer
    {
        public float time = 5f;
        /// <summary>
        /// Unity removes the trail's points here; this does nothing.
        /// </summary>
        public void Clear() { }
    }

    public class LineRenderer : Renderer { }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
        /// <summary>
        /// Unity's getter gives the filter its own copy of the shared mesh; this one returns
        /// sharedMesh itself.
        /// </summary>
        public Mesh mesh { get { return sharedMesh; } set { sharedMesh = value; } }
    }

    public class Mesh : Object
    {
        public Bounds bounds;
    }
}
