using UnityEngine;

/* This is a flight simulator in intent but it can be used for most any spatial choice you wish for a immersive game */
public struct Viewpointf
{
    /// <summary>
    /// Value type: each Locality holds its own copy, so later edits to a caller's variable don't
    /// reach it.
    /// </summary>
    public string label;
    public Vector3 loc;
    public Vector3 orientation;

    public Viewpointf(string vpLabel, Vector3 coord, Vector3 orient)
    {
        label = vpLabel;
        loc = coord;
        orientation = orient;
    }
}
