/*
 * Switches a mesh filter between its own mesh and a cached mesh that merges in a separate cap
 * mesh, so a lid can be shown or hidden by swapping meshes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Cap
{
    public enum Tag
    {
        Item,
        Other
    }

    private MeshFilter mainfilter;

    private MeshFilter capfilter;

    private Mesh nocapMesh;

    private string lcId;

    public static Dictionary<string, Mesh> CapMeshes = new Dictionary<string, Mesh>();

    public Cap(MeshFilter thisfilter, int id, Cap.Tag tag, GameObject target)
    {
        this.mainfilter = thisfilter;
        this.capfilter = target.GetComponent<MeshFilter>();
        // The cache key is the tag name plus the id, so Item with id 12 gives "Item12"; the merged
        // mesh is built once per key and reused by later instances.
        this.lcId = Enum.GetName(typeof(Cap.Tag), tag) + id;
        this.nocapMesh = this.mainfilter.sharedMesh;
        // The cap's own renderer is removed so that only the merged mesh draws it.
        UnityEngine.Object.Destroy(target.GetComponent<MeshRenderer>());
        if (!Cap.CapMeshes.ContainsKey(this.lcId))
        {
            CombineInstance[] combine = new CombineInstance[]
            {
                new CombineInstance
                {
                    mesh = this.mainfilter.sharedMesh,
                    transform = thisfilter.transform.worldToLocalMatrix * this.mainfilter.transform.localToWorldMatrix
                },
                new CombineInstance
                {
                    mesh = this.capfilter.sharedMesh,
                    transform = thisfilter.transform.worldToLocalMatrix * this.capfilter.transform.localToWorldMatrix
                }
            };
            Mesh mesh = new Mesh();
            mesh.CombineMeshes(combine, true);
            Cap.CapMeshes.Add(this.lcId, mesh);
        }
    }

    public bool IsOpen
    {
        get
        {
            return this.mainfilter.sharedMesh == this.nocapMesh;
        }
    }

    public void Open(bool state)
    {
        // Open(true) shows the capless mesh, which makes IsOpen return true.
        this.mainfilter.sharedMesh = ((!state) ? Cap.CapMeshes[this.lcId] : this.nocapMesh);
    }
}
