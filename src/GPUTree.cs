/*
 * Prepares a group of mesh objects at startup. It can spin each visited transform randomly about
 * world up, and can give each one a collider: a copy of child 0's box collider, or a convex mesh
 * collider when child 0 has none. It then either hands one shared property block to every
 * MeshRenderer, or bakes all the meshes into a single mesh on this object.
 */
using UnityEngine;
using System.Collections.Generic;
public class GPUTree : MonoBehaviour {
    public bool mergeMeshes = false;
    public bool copyCollider = false;
    public bool randomizeRot = false;

    /// <summary>
    /// Static, so every GPUTree instance hands its renderers the same block; it is created on first
    /// use.
    /// </summary>
    static MaterialPropertyBlock block;

    void Start() {
        if (randomizeRot) {
            Utils.Edit(transform, (x, y) => {
                x.transform.Rotate(Vector3.up, Random.Range(-180f, 180f));
            });
        }

        if (copyCollider) {
            BoxCollider collr = transform.GetChild(0).GetComponent<BoxCollider>();
            if (collr != null) {
                Utils.Edit(transform, (x, y) => {
                    var bolkr = x.GetComponent<BoxCollider>();
                    if (bolkr == null) bolkr = x.gameObject.AddComponent<BoxCollider>();
                    bolkr.size = collr.size;
                    bolkr.center = collr.center;
                });
            } else {
                Utils.Edit(transform, (x, y) => {
                    var Messhr = x.GetComponent<MeshCollider>();
                    if (Messhr == null) {
                        Messhr = x.gameObject.AddComponent<MeshCollider>();
                        Messhr.convex = true;
                    }
                });
            }
        }

        if (!mergeMeshes) {
            if (block == null) block = new MaterialPropertyBlock();
            Utils.Edit(transform, (x, y) => {
                Utils.Modify(x.GetComponentsInChildren<MeshRenderer>(), (u) => u.SetPropertyBlock(block));
            });
        } else {
            // Each visited mesh's submesh 0 is baked into this object's local space (worldToLocal
            // times the part's localToWorld). Child 0's material is reused for the whole result,
            // so all parts are expected to share it.
            Mesh mesh = new Mesh();
            mesh.name = "SDsd";
            List<CombineInstance> inst = new List<CombineInstance>();
            GetComponent<MeshRenderer>().sharedMaterial = transform.GetChild(0).GetComponent<MeshRenderer>().sharedMaterial;
            Utils.Edit(transform, (x, y) => {
                inst.Add(new CombineInstance() {
                    mesh = x.GetComponent<MeshFilter>().sharedMesh,
                    subMeshIndex = 0,
                    transform = transform.worldToLocalMatrix * x.localToWorldMatrix
                });
                Destroy(x.gameObject);
            });
            mesh.CombineMeshes(inst.ToArray(), true);
            GetComponent<MeshFilter>().sharedMesh = mesh;
        }
    }
}
