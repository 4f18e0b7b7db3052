/*
 * Spins the object by perSecRot degrees per second on each local axis, advancing the local Euler
 * angles every physics step.
 */
using UnityEngine;

public class RoofFan : MonoBehaviour
{
    public Vector3 perSecRot;

    private void FixedUpdate()
    {
        transform.localEulerAngles += perSecRot * Time.smoothDeltaTime;
    }
}
