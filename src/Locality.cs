/*
 * Ties a named viewpoint to a transform marking its place. That is either an existing scene
 * object, whose local position (plus an optional offset) seeds the viewpoint, or a new empty
 * object placed at the viewpoint location and optionally parented. Locations reads the transform,
 * offset and orientation to move the player.
 */
using UnityEngine;

public class AutoLocale
{
    private GameObject rep;
    public Transform repTrans;

    Viewpointf Vp;

    public AutoLocale(Viewpointf v)
    {
        // Makes a fresh unparented marker object at the viewpoint location.
        rep = new GameObject();
        repTrans = rep.transform;
        Vp = v;
        repTrans.localPosition = v.loc;
    }
}
public class Locality
{
    Viewpointf Vp;
    GameObject autoRep;
    Vector3 offset;


    public Transform repTrans;

    /// <summary>
    /// The offset stays zero here, and obj must not be null.
    /// </summary>
    public Locality(string name, GameObject obj, Vector3 vpOrient)
    {
        repTrans = obj.transform;
        Vp = new Viewpointf(name, obj.transform.localPosition, vpOrient);
    }
    public Locality(string name, GameObject obj, Vector3 vpOffset, Vector3 vpOrient)
    {
        repTrans = obj.transform;
        offset = vpOffset;
        // The offset is stored as well, so any code that adds GetOffset to the object's position
        // applies it a second time.
        Vp = new Viewpointf(name, (obj.transform.localPosition + vpOffset), vpOrient);
    }

    public Locality(Viewpointf v, GameObject parent, Vector3 vpOffset)
    {
        autoRep = new GameObject();
        repTrans = autoRep.transform;
        
        offset = vpOffset;
        // With a parent, v.loc is taken relative to that parent; without one, it is a world
        // position.
        if (parent != null) autoRep.transform.parent = parent.transform;
        repTrans.localPosition = v.loc;
        Vp = v;
    }

    public Viewpointf GetVp() { return Vp; }
    public Vector3 GetPos() { return repTrans.position; }
    public Vector3 GetOffset() { return offset; }
    public string GetName() { return Vp.label; }
}
