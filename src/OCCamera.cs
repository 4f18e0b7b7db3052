/*
 * Stores a camera object and a Viewpointf and does nothing else with them.
 */
using UnityEngine;

public class OCCamera
{
    private Camera OCCam;
    Viewpointf camVp;
    private GameObject camObj;
    public OCCamera(GameObject camObject, Viewpointf vp)
    {
        camObj = camObject;
        camVp = vp;
    }
}
