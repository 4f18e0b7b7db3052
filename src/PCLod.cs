/*
 * Swaps an object's rendered mesh between a default mesh combined from defMeshes and a PC mesh
 * combined from pcMeshes. Initialize merges each group into the main filter's local space and
 * caches the pair in a static dictionary keyed by the filter's original shared mesh, so later
 * objects with that mesh reuse it. It then destroys the source objects and points LOD 0 at the
 * main renderer. ClearAll destroys every cached mesh and empties the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[Serializable, Finalize(nameof(ClearAll))]
public class PCLod
{
    public static Dictionary<Mesh, (Mesh, Mesh)> cachedMeshes = new Dictionary<Mesh, (Mesh, Mesh)>();
    public MeshFilter[] defMeshes;
    public MeshFilter[] pcMeshes;
    MeshFilter filter;
    Mesh defMesh;
    Mesh pcMesh;

    public static void ClearAll()
    {
        if (cachedMeshes == null) return;
        foreach(var (d, p) in cachedMeshes.Values)
        {
            if (d != null)
                UnityEngine.Object.Destroy(d);
            if (p != null)
                UnityEngine.Object.Destroy(p);
        }
        cachedMeshes.Clear();
    }

    public void Initialize(MeshFilter mainfilter)
    {
        filter = mainfilter;
        var sharedmesh = filter.sharedMesh;
        // The key is read before SetDefaultMesh replaces sharedMesh, so it is the prefab's
        // original mesh.
        if (cachedMeshes.ContainsKey(sharedmesh))
        {
            var inf = cachedMeshes[sharedmesh];
            defMesh = inf.Item1;
            pcMesh = inf.Item2;
        }
        else
        {
            defMesh = new Mesh();
            pcMesh = new Mesh();
            List<CombineInstance> inst = new List<CombineInstance>(10);
            // Multiplying worldToLocal of the main filter by each part's localToWorld maps part
            // vertices into the main filter's space, so the merged mesh lines up when drawn there.
            var glmatrix = filter.transform.worldToLocalMatrix;
            Utils.Modify(defMeshes, (x) => 
            {
                inst.Add(new CombineInstance()
                {
                    mesh = x.sharedMesh,
                    subMeshIndex = 0,
                    transform = glmatrix * x.transform.localToWorldMatrix
                });
            });
            defMesh.CombineMeshes(inst.ToArray());
            inst.Clear();
            Utils.Modify(pcMeshes, (x) => 
            {
                inst.Add(new CombineInstance()
                {
                    mesh = x.sharedMesh,
                    subMeshIndex = 0,
                    transform = glmatrix * x.transform.localToWorldMatrix
                });
            });
            pcMesh.CombineMeshes(inst.ToArray());
            cachedMeshes.Add(sharedmesh, (defMesh, pcMesh));
        }

        // Source objects other than the main filter are destroyed even when the meshes came from
        // the cache.
        Utils.Modify(defMeshes, (x) => { if (x != mainfilter) UnityEngine.Object.Destroy(x.gameObject); });
        Utils.Modify(pcMeshes, (x) => { if (x != mainfilter) UnityEngine.Object.Destroy(x.gameObject); });
        SetDefaultMesh();
        var lodGroup = filter.GetComponent<LODGroup>();
        if (lodGroup != null)
        {
            var lods = lodGroup.GetLODs();
            // LOD 0 now renders only the main filter's renderer, because the other renderers were
            // destroyed.
            lods[0] = new LOD(lods[0].screenRelativeTransitionHeight, new Renderer[1] {filter.GetComponent<Renderer>()});
            lodGroup.SetLODs(lods);
        }
    }
    public void SetDefaultMesh()
    {
        filter.sharedMesh = defMesh;
    }

    public void SetPCMesh()
    {
        filter.sharedMesh = pcMesh;
    }

    public interface IPCLod
    {
        PCLod gPClod {get;}
    }
}
