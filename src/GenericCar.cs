/*
 * A Vehicle that accumulates steering and torque inputs, passes them to the two front wheels and
 * yaws the body. The constructor stores the given maxima as initial limits and sets the make hash;
 * the working limits used by UpdateCar keep their field defaults until UpdateMaxSettings changes
 * them. rbTrans comes from Vehicle and is set only by VehicleInit, so that has to run before
 * UpdateCar.
 */
using UnityEngine;

public class GenericCar : Vehicle
{
    /// <summary>
    /// Reciprocal, so the yaw is computed with a multiply.
    /// </summary>
    private const float DIV1p8f = 1.0f / 1.8f;
    private float maxMotorTorque = 400f;
    private float maxSteeringAngle = 32.0f;
    private float initialMaxMotorTorque = 400f;
    private float initialMaxSteeringAngle = 32.0f;
    private float motorTorq = 2.0f;
    private float steeringAngle = 0f;
    private const float steeringMultiplier = 0.2f;
    private GenericWheel frontRightWheel;
    private GenericWheel frontLeftWheel;

    private string GCStringName = "GenericCar";

    
    public GenericCar(float maxMotorTorque,
         float maxSteeringAngle, GameObject FL, GameObject FR, GameObject BL, GameObject BR)
    {
        SetMyVehicleMake(Animator.StringToHash(GCStringName));
        SetMaxSteeringAngle(maxSteeringAngle);
        SetMaxTorq(maxMotorTorque);
        
        frontRightWheel = new GenericWheel(FR);
        frontLeftWheel = new GenericWheel(FL);
    }

    protected void SetMaxTorq(float maxT)
    {
        initialMaxMotorTorque = maxT;          
    }

    protected void SetMaxSteeringAngle(float maxSA)
    {
        initialMaxSteeringAngle = maxSA;
    }

    /// <summary>
    /// Changes only the working limits; the initial values from the constructor are kept.
    /// </summary>
    protected void UpdateMaxSettings(float torqMax, float steeringMax)
    {
        maxMotorTorque = torqMax;
        maxSteeringAngle = steeringMax;
    }
    
    public void UpdateCar(float steering, float torque)
    {
        // presuming that our controller is shared across across vehicles,
        // we are updating the input-to-control (initial) ratio, but not the 
        // initial ratio, which can be restored when needed (e.g hot transition).

        // This design can accomodate custom ratios for exotic Vehicles.
        
        if (Mathf.Abs(steeringAngle + steering * steeringMultiplier) < maxSteeringAngle)
        {
            // While the scaled next angle stays inside the limit, the raw input is added.
            steeringAngle += steering;
        }
        else
        {
            // Reached when the scaled next angle is at or past the limit, e.g. at -32 with
            // steering -1 (|-32.2| is not below 32); the angle is clamped to the limit and held
            // there unless the input turns back toward centre.
            if (steeringAngle < 0f)
            {
                if (steeringAngle < (-maxSteeringAngle))
                {
                    steeringAngle = -maxSteeringAngle;
                }
                
                if (steering > 0f)
                {
                    steeringAngle += steering;
                }
            }
            else
            {
                if (steeringAngle > maxSteeringAngle)
                {
                    steeringAngle = maxSteeringAngle;
                }
                
                if (steering < 0f)
                {
                    steeringAngle += steering;
                }
            }
        }
        

        // Torque input is added only when its own magnitude is under the limit; the running sum
        // itself is not capped.
        if (Mathf.Abs(torque) < maxMotorTorque)
        {
            motorTorq += torque;
        }
            
        // Each wheel takes motorTorq as its local x rotation in degrees and steeringAngle as its
        // parent's yaw.
        frontRightWheel.UpdateWheel(steeringAngle, motorTorq);
        frontLeftWheel.UpdateWheel(steeringAngle, motorTorq);
        
        Vector3 rot = rbTrans.localEulerAngles;
        // Body yaw is the steering angle divided by 1.8, e.g. 18 degrees of steering yaws the body
        // 10 degrees; pitch is zeroed.
        rot.y = steeringAngle * DIV1p8f;
        rot.x = 0.0f;
        rbTrans.localEulerAngles = rot;
    }

    protected float GetStearingAngle()
    {
        return steeringAngle;
    }
}
