using System;
using UnityEngine;

/// <summary>
/// A part's cables. When the part is fitted, PCBlock joins each cable's start point i to a free
/// connector pivot named "__" + connectId[i] and sweeps wirePattern[i] along the curve between them.
/// </summary>
public class WireConnected : MonoBehaviour
{
    public BezierWire.Point[] locPoints;
    public int[] connectId;
    public PatternMesh[] wirePattern;
    public int[] resolution;
    public float[] tangentLen;

    /// <summary>
    /// Cross-section of a cable at its start [0] and its end [1]: a ring mesh and the scale applied
    /// to its vertices.
    /// </summary>
    [Serializable]
    public class PatternMesh
    {
        public Mesh start, end;
        public Vector3 startScale = Vector3.one, endScale = Vector3.one;

        public (Mesh, Vector3) this[int i] => i == 0 ? (start, startScale) : (end, endScale);
    }
}
