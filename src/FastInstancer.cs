/*
 * Takes every child MeshRenderer at start, groups their world matrices by shared mesh, destroys
 * the original objects, and then redraws the groups each frame with GPU instancing. Each group is
 * drawn with the material of the first renderer seen for its mesh.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class FastInstancer : MonoBehaviour {
    private MeshRenderer[] objects;
    private List<Mesh> filters;

    /// <summary>
    /// Keyed by shared mesh; the material is fixed by the first renderer found for that mesh, so
    /// later renderers with another material are drawn with it.
    /// </summary>
    private Dictionary<Mesh, Tuple<Material, List<Matrix4x4>>> objs;

    private void Start() {
        filters = new List<Mesh>();
        objects = GetComponentsInChildren<MeshRenderer>();
        objs = new Dictionary<Mesh, Tuple<Material, List<Matrix4x4>>>();
        objects.Modify(x => {
            var msh = x.GetComponent<MeshFilter>().sharedMesh;
            if (!objs.ContainsKey(msh)) {
                // A mesh's first occurrence creates its group and records it in filters, which
                // Update iterates to issue the draw calls.
                objs.Add(msh, new Tuple<Material, List<Matrix4x4>>(x.sharedMaterial, new List<Matrix4x4>() { x.transform.localToWorldMatrix }));
                filters.Add(msh);
            }
            else {
                objs[msh].Item2.Add(x.transform.localToWorldMatrix);
            }
            // The matrix is already captured, so the object can be destroyed; its static placement
            // is reproduced by the instanced draw.
            Destroy(x.gameObject);
        });
    }

    private void Update() {
        // Only submesh 0 is drawn, and the matrix list is copied to a new array every frame.
        filters.Modify(x => Graphics.DrawMeshInstanced(x, 0, objs[x].Item1, objs[x].Item2.ToArray()));
    }

}
