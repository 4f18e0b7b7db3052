// Stand-in for Unity's renderers and LOD groups (Unity is not on this machine): they hold their
// materials and compute their world bounds; nothing is drawn.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] Material[] mats = new Material[0];
        bool instanced;
        MaterialPropertyBlock block;

        [field: SerializeField] public bool enabled { get; set; } = true;

        public Material sharedMaterial { get => mats.Length > 0 ? mats[0] : null; set => sharedMaterials = new[] { value }; }
        public Material[] sharedMaterials
        {
            get => (Material[])mats.Clone();
            set { mats = (Material[])value.Clone(); instanced = false; }
        }

        // The first read gives this renderer its own copy of the shared material, as Unity does.
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial != null)
                {
                    var copy = (Material[])mats.Clone();
                    copy[0] = new Material(copy[0]) { name = copy[0].name + " (Instance)" };
                    mats = copy;
                    instanced = true;
                }
                return sharedMaterial;
            }
        }

        internal virtual Mesh RenderedMesh => GetComponent<MeshFilter>()?.sharedMesh;

        // The mesh bounds moved into world space by this object's transform.
        public Bounds bounds
        {
            get
            {
                Mesh m = RenderedMesh;
                if (m == null) return new Bounds(transform.position, Vector3.zero);
                Matrix4x4 w = transform.localToWorldMatrix;
                var b = new Bounds(w.MultiplyPoint3x4(m.bounds.center), Vector3.zero);
                foreach (Vector3 c in Corners(m.bounds)) b.Encapsulate(w.MultiplyPoint3x4(c));
                return b;
            }
        }

        internal static IEnumerable<Vector3> Corners(Bounds b) =>
            Enumerable.Range(0, 8).Select(i => b.center + Vector3.Scale(b.extents, new Vector3((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1)));

        // Visible when enabled on an active object and inside the view of an enabled camera.
        public bool isVisible => enabled && gameObject.activeInHierarchy && Camera.allCameras.Any(c => c.Sees(bounds));

        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = properties;
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        [field: SerializeField] public Mesh sharedMesh { get; set; }
        [field: SerializeField] public Transform[] bones { get; set; } = new Transform[0];
        [field: SerializeField] public Transform rootBone { get; set; }

        internal override Mesh RenderedMesh => sharedMesh;
    }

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
        [SerializeField] LOD[] lods = new LOD[0];

        [field: SerializeField] public bool enabled { get; set; } = true;

        public LOD[] GetLODs() => (LOD[])lods.Clone();
        public void SetLODs(LOD[] value) => lods = (LOD[])value.Clone();
    }
}
