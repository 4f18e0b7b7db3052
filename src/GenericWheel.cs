/*
 * Poses a wheel object and its parent from steering and spin values: the wheel's own transform
 * takes the spin as its local x angle with a fixed z of 90 degrees, and the parent takes the
 * steering angle as its only rotation. The wheel object needs a parent transform.
 */
using UnityEngine;

public class GenericWheel
{
    private readonly GameObject wheelObj;
    private readonly Transform wheelTrans;
    private readonly Transform wheelParentTrans;

    public GenericWheel (GameObject w)
    {
        wheelObj = w;
        wheelTrans = wheelObj.transform;
        wheelParentTrans = wheelTrans.parent.gameObject.transform;
        Vector3 rotation;
        rotation.z = wheelTrans.localEulerAngles.z;
    }

    public void UpdateWheel(float steeringAngle, float motorTorq)
    {
        Vector3 rotation = wheelTrans.localEulerAngles;
        rotation.x = motorTorq;
        rotation.y = 0f;
        rotation.z = 90.0f; 
        
        wheelTrans.localEulerAngles = rotation;

        Vector3 parentRotation = wheelParentTrans.localEulerAngles;
        parentRotation.y = steeringAngle;
        parentRotation.x = 0.0f;
        parentRotation.z = 0.0f;
        wheelParentTrans.localEulerAngles = parentRotation;
    }

}
