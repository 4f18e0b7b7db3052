// Stand-in for UnityEngine.Mesh and MeshFilter (Unity is not on this machine): a mesh keeps its
// arrays and computes its bounds, normals and combinations; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // The game only carries bone weights from mesh to mesh.
    public struct BoneWeight { }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
    }

    // Arrays are never changed in place, so a mesh copied field by field (Instantiate) is independent
    // of its original; the getters hand out copies, as Unity's do.
    public sealed class Mesh : Object
    {
        Vector3[] verts = new Vector3[0], norms = new Vector3[0];
        Vector2[] uvs = new Vector2[0];
        Color[] cols = new Color[0];
        BoneWeight[] weights = new BoneWeight[0];
        Matrix4x4[] poses = new Matrix4x4[0];
        int[][] subMeshes = { new int[0] };

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        public Vector3[] vertices { get => Copy(verts); set => verts = Copy(value); }
        public Vector3[] normals { get => Copy(norms); set => norms = Copy(value); }
        public Vector2[] uv { get => Copy(uvs); set => uvs = Copy(value); }
        public Color[] colors => Copy(cols);
        public Color32[] colors32 { get => cols.Select(c => (Color32)c).ToArray(); set => cols = value == null ? new Color[0] : value.Select(c => (Color)c).ToArray(); }
        public BoneWeight[] boneWeights { get => Copy(weights); set => weights = Copy(value); }
        public Matrix4x4[] bindposes { get => Copy(poses); set => poses = Copy(value); }
        public int vertexCount => verts.Length;
        public Bounds bounds { get; private set; }

        // Setting the triangles makes one submesh of them and recalculates the bounds, as in Unity.
        public int[] triangles
        {
            get => subMeshes.SelectMany(s => s).ToArray();
            set
            {
                subMeshes = new[] { Copy(value) };
                RecalculateBounds();
            }
        }

        public void Clear()
        {
            verts = norms = new Vector3[0];
            uvs = new Vector2[0];
            cols = new Color[0];
            weights = new BoneWeight[0];
            subMeshes = new[] { new int[0] };
            bounds = default;
        }

        public void MarkDynamic() { }

        public void RecalculateBounds()
        {
            if (verts.Length == 0) { bounds = default; return; }
            var b = new Bounds(verts[0], Vector3.zero);
            foreach (var v in verts) b.Encapsulate(v);
            bounds = b;
        }

        // Each vertex gets the normalized sum of the (area-weighted) normals of the triangles using it.
        public void RecalculateNormals()
        {
            var n = new Vector3[verts.Length];
            int[] t = triangles;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 face = Vector3.Cross(verts[t[i + 1]] - verts[t[i]], verts[t[i + 2]] - verts[t[i]]);
                n[t[i]] += face; n[t[i + 1]] += face; n[t[i + 2]] += face;
            }
            norms = n.Select(v => v.normalized).ToArray();
        }

        // Appends the given submesh of every instance, its positions and normals moved by the
        // instance's matrix; merged into one submesh or kept as one submesh per instance. Missing
        // vertex attributes of a part are filled with defaults.
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes = true, bool useMatrices = true)
        {
            var v = new List<Vector3>(); var n = new List<Vector3>(); var u = new List<Vector2>(); var c = new List<Color>();
            var subs = new List<int[]>();
            bool hasN = combine.Any(ci => ci.mesh.norms.Length > 0), hasU = combine.Any(ci => ci.mesh.uvs.Length > 0), hasC = combine.Any(ci => ci.mesh.cols.Length > 0);
            foreach (var ci in combine)
            {
                Mesh m = ci.mesh;
                Matrix4x4 mat = useMatrices ? ci.transform : Matrix4x4.identity;
                int start = v.Count;
                v.AddRange(m.verts.Select(p => mat.MultiplyPoint(p)));
                if (hasN) n.AddRange(m.norms.Length > 0 ? m.norms.Select(p => mat.MultiplyVector(p).normalized) : new Vector3[m.verts.Length]);
                if (hasU) u.AddRange(m.uvs.Length > 0 ? m.uvs : new Vector2[m.verts.Length]);
                if (hasC) c.AddRange(m.cols.Length > 0 ? m.cols : Enumerable.Repeat(Color.white, m.verts.Length));
                subs.Add(m.subMeshes[ci.subMeshIndex].Select(i => i + start).ToArray());
            }
            Clear();
            verts = v.ToArray(); norms = n.ToArray(); uvs = u.ToArray(); cols = c.ToArray();
            subMeshes = mergeSubMeshes ? new[] { subs.SelectMany(s => s).ToArray() } : subs.ToArray();
            RecalculateBounds();
        }
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh meshData;
        bool instanced;

        public Mesh sharedMesh { get => meshData; set { meshData = value; instanced = false; } }

        // The first read gives this filter its own copy of the shared mesh, as Unity does.
        public Mesh mesh
        {
            get
            {
                if (!instanced && meshData != null) { meshData = Instantiate(meshData); instanced = true; }
                return meshData;
            }
            set => sharedMesh = value;
        }
    }
}
