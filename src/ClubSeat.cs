/*
 * Places a seat so that its stand point lands on a target. OnStart computes, once per item id, the
 * height of the mesh's lowest point relative to the pivot. The placement methods add that offset
 * and cancel the horizontal gap between the pivot and standPos.
 */
using System.Collections.Generic;
using UnityEngine;

public class ClubSeat : ComputerItem {

    /// <summary>
    /// Shared by every seat with the same id, so the offset is taken at the rotation of the first
    /// one started.
    /// </summary>
    static Dictionary<int, float> cachedYOffsets = new Dictionary<int, float>();
    Vector3 yOffset;

    [SerializeField]
    private Transform standPos;

    /// <summary>
    /// Gives a point 0.9 units along standPos.right from the seat, with the opposite direction
    /// flattened onto the ground plane; the Inv form mirrors it.
    /// </summary>
    public (Vector3, Vector3) rearSidePosDir => (transform.position + standPos.right * 0.9f, Vector3.Scale(-standPos.right, new Vector3(1, 0, 1)));
    public (Vector3, Vector3) rearSidePosDirInv => (transform.position - standPos.right * 0.9f, Vector3.Scale(standPos.right, new Vector3(1, 0, 1)));
    public (Vector3, Vector3) sitPosDir => (standPos.position, standPos.forward);
    protected override void OnStart()
    {
        float yOff;
        int id = GetComponent<Item>().getId;
        if (cachedYOffsets.ContainsKey(id)) yOff = cachedYOffsets[id];
        else
        {
            Bounds bounds = GetComponent<MeshFilter>().sharedMesh.bounds;
            // Rotated center minus rotated extents gives the bounds' lower y relative to the
            // pivot. Negating it moves the pivot so that this point sits at the target height.
            yOff = (transform.rotation * bounds.center).y - (transform.rotation * bounds.extents).y;
            cachedYOffsets.Add(id, yOff);
        }
        yOffset = -Vector3.up * yOff;
        colliders = GetComponentsInChildren<Collider>();
    }
    
    public void SetRelatedPos(Vector3 pos) {
        transform.position = pos + yOffset - Vector3.Scale(standPos.position - transform.position, new Vector3(1, 0, 1));
    }

    public void SetRestPos(Transform restPos)
    {
        // Rotation is set first, so standPos.position on the next line already reflects the new
        // orientation.
        transform.rotation = restPos.rotation * Quaternion.Inverse(standPos.localRotation);
        transform.position = restPos.position + yOffset - Vector3.Scale(standPos.position - transform.position, new Vector3(1, 0, 1));
    }
    Collider[] colliders;

    protected override void OnPlace()
    {
        base.OnPlace();
        if (mytable != null) SetRestPos(mytable.restPos);
    }
}
