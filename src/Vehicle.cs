/*
 * Base for player vehicles. VehicleInit stores the outer object and its rotation, takes the first
 * child with a Rigidbody as the physics body and records that body's default pose. The overloads
 * also set the make hash and the third-person camera offset. RestoreInitialOrientation puts both
 * rotations back to those defaults, so it needs a body to have been found.
 */
using System.Collections.Generic;
using UnityEngine;


public class Vehicle
{
    public GameObject vehichleObj;
    int vehicleMake;  // Use Animator.StringToHash(Name)
    public Quaternion DefaultQRot;
    public GameObject rbShapeObj;
    public Rigidbody rb;
    public Transform rbTrans;
    public Vector3 defaultRbLocalPos;
    public Quaternion DefaultRBQRot;
    private float rbYPos;
    private bool yAxisOnlyRotation;
    /// <summary>
    /// 0 marks a make that has not been set.
    /// </summary>
    protected int myVehicleMake = 0x0; // unset hash

    
    private List<Camera> camList = new List<Camera>(); 
    protected Vector3 thirdPersonCameraPos = new Vector3(0.0f, 0.0f, -3.5f);  //default

    // can assume hashID was created through super
    public void VehicleInit(GameObject obj, int makeHashID, Vector3 threePCamPos)
    {
        // The base init runs first; make and camera position are set after it.
        VehicleInit(obj);
        SetMyVehicleMake(makeHashID);
        Set3PCamPos(threePCamPos);
    }
    
    public void VehicleInit(GameObject obj, int makeHashID)
    {
        VehicleInit(obj);
        SetMyVehicleMake(makeHashID);
    }

    // house keeping
    public void VehicleInit(GameObject obj)
    {
            GameObject g;
            bool f = false;

            vehichleObj = obj; // outer container
            DefaultQRot = obj.transform.localRotation;
            int c = obj.transform.childCount;
            for (int i = 0; i < c; ++i)
            {
                g = obj.transform.GetChild(i).gameObject;
                // The f flag keeps the first child that has a Rigidbody and skips later ones; if
                // no child has one, rbShapeObj ends as the last child and rb is null.
                if (g != null && !f)
                {
                    rbShapeObj = g;
                    rb= rbShapeObj.GetComponent<Rigidbody>();
                    if (rb != null)
                    {
                        f = true;
                        rbTrans = rbShapeObj.transform;
                        DefaultRBQRot = rbTrans.localRotation;
                        defaultRbLocalPos = rbTrans.localPosition;
                        // Keeps the body's starting local height for subclasses.
                        rbYPos = defaultRbLocalPos.y;
                    }
                }
            }

            if (false == f)
            {
                Debug.Log("Note: no rb found for vehicle ");
            }
    }

    // crash recovery
    public void RestoreInitialOrientation()
    {
        // Only rotations are restored; positions stay where they are.
        vehichleObj.transform.localRotation = DefaultQRot;
        rbTrans.localRotation = DefaultRBQRot;
    }
    
    protected void AddCamera(Camera cam)
    {
        camList.Add(cam);
    }

    protected float GetRBYPos()
    {
        return rbYPos;
    }

    public void SetHorizontalOnlyRotation(bool flag)
    {
        yAxisOnlyRotation = flag;
    }

    protected bool HorizontalRotation()
    {
        return yAxisOnlyRotation;
    }

    public Vector3 Get3PPos()
    {
        return thirdPersonCameraPos;
    }

    public int GetMyVehicleMake()
    {
        return myVehicleMake;
    }

    protected void SetMyVehicleMake(int make)
    {
        myVehicleMake = make;
    }

    public void Set3PCamPos(Vector3 pos)
    {
        thirdPersonCameraPos = pos;
    }
}
