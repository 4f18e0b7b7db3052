using System;
using UnityEngine;

/// <summary>
/// A cargo area of a vehicle: items found inside its collider get parented to the vehicle. The
/// sphere of center and radius encloses the collider, for a cheap first overlap test.
/// </summary>
[Serializable]
public struct TransportBox
{
    public Collider collid;
    [NonSerialized] public Transform parent;
    [NonSerialized] public float radius;

    public Vector3 center => collid.bounds.center;

    public void Initiailize(Transform parent)
    {
        this.parent = parent;
        radius = collid.bounds.extents.magnitude;
    }
}
