/*
 * At Start, overwrites every normal of the shared mesh with straight up, so lighting ignores the
 * blade's slope; a shared mesh is the asset itself, so every object using it is affected.
 */
using UnityEngine;

public class GrassNormal : MonoBehaviour
{
    void Start()
    {
        var mf = GetComponent<MeshFilter>();
        var m = mf.sharedMesh;
        var norms = m.normals;
        // The callback writes into norms by index, so the array itself changes, and the write-back
        // on the next step then applies it.
        Utils.Modify(norms, (x, i) =>
        {
            norms[i] = new Vector3(0, 1, 0);
        });
        m.normals = norms;
    }
}
