/*
 * Describes a wire-connected object: transform, points, connection ids, mesh patterns and sizes.
 */
using UnityEngine;

public interface IWireConnected
{
    Transform transf { get; }
    Transform[] locPoints { get; }
    int[] connectId { get; }
    Mesh[][] wirePattern { get; }
    Vector3[] size { get; }
}
