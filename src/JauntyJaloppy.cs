/*
 * Builds one specific car: loads its prefab from Resources, parents an instance under the given
 * object, finds the four wheel objects by tag and wraps them in a GenericCar with this car's
 * torque, steering and camera settings. The other methods pass straight through to that
 * GenericCar.
 */
using UnityEngine;

public class JauntyJaloppy
{
    private const float maxMotorTorque = 400f;  // for 0.005 interval updates, // 0.1 / 0.2 interval: 80 / 160
    private const float maxSteeringAngle = 30f;

    public GenericCar jauntyJaloppy;
    GameObject instanceObject;
    

    //x: default position for OC use
    protected Vector3 thirdPCameraPos = new Vector3(0.0f, 0.5f, -5.5f);


    private string JJStringName = "JauntyJaloppy";
    
    public JauntyJaloppy(GameObject parent, bool initiallyActive)
    {
        #pragma warning disable 612,618
        
        // Maintenance: the string labels are not centralized.
        GameObject g = Resources.Load<GameObject>(JJStringName);
        if (g == null)
        {
            Debug.Log("Error: " + JJStringName + " tag not found");
        }
        else
        {
            // The instance stays active until the last line, so FindGameObjectWithTag, which
            // returns only active objects, can find its wheels; with several tagged objects in the
            // scene each search returns just one.
            instanceObject = Object.Instantiate(g);
            instanceObject.transform.parent = parent.transform;

            GameObject FL = GameObject.FindGameObjectWithTag("frontLeftW");
            if (FL == null)
            {
                Debug.Log("Error: FL null");
            }

            GameObject FR = GameObject.FindGameObjectWithTag("frontRightW");
            GameObject BL = GameObject.FindGameObjectWithTag("backLeftW");
            GameObject BR = GameObject.FindGameObjectWithTag("backRightW");

            // GenericCar keeps only the front wheels; BL and BR are passed but not stored.
            jauntyJaloppy = new GenericCar(maxMotorTorque, maxSteeringAngle, FL, FR, BL, BR);
            jauntyJaloppy.Set3PCamPos(thirdPCameraPos);
            // VehicleInit picks the child with a Rigidbody and sets the make hash again from this
            // class's name, replacing the "GenericCar" hash set by the constructor.
            jauntyJaloppy.VehicleInit(instanceObject, Animator.StringToHash(JJStringName));
        }
        jauntyJaloppy.SetHorizontalOnlyRotation(true);
        instanceObject.SetActive(initiallyActive);

        #pragma warning restore 612,618
    }

    public void UpdateVehicle(float steering, float torq)
    {
        jauntyJaloppy.UpdateCar(steering, torq);
    }

    public int GetVehicleMake()
    {
        return jauntyJaloppy.GetMyVehicleMake();
    }

    public Vector3 Get3PPos()
    {
        return jauntyJaloppy.Get3PPos();
    }

    public Vehicle GetVehicle()
    {
        return jauntyJaloppy;
    }
}
