/*
 * Hitch point a trailer joins: attachPivot is where the trailer's anchor is placed, and rootRb is
 * the body its joint connects to. Events go to every ITrailerAttached on this object and its
 * parents.
 */
using UnityEngine;

public class TrailerAttachable : MonoBehaviour
{
    public Transform attachPivot;
    public Rigidbody rootRb; //последний родитель тачки

    public void NotifyAttach(TrailerBehaviour beh)
    {
        var coms = GetComponentsInParent(typeof(ITrailerAttached));
        if (coms != null)
            coms.Modify(x => (x as ITrailerAttached).OnTrailerAttach(beh));
    }
    public void NotifyDetach(TrailerBehaviour beh)
    {
        var coms = GetComponentsInParent(typeof(ITrailerAttached));
        if (coms != null)
            coms.Modify(x => (x as ITrailerAttached).OnTrailerDetach(beh));
    }
}
