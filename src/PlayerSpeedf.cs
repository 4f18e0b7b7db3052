using CFO;
using UnityEngine;

/* The modifier pattern can address modifying the player movement  in the way that you want for the game you are making.
 * And, unlike my being opaque  I urge you to make these modifyers  more transparent in the code as you deem suited.
 * And since they all are Modifiers, there is nothing wrong with having them work along  side each other, for there is
 * but only one PlayerMove position using delta transformations */
public static class PlayerSpeedf
{
    public const float DIV1p2 = 4.8333335f;
    public const float BURST_SPEED_LIMIT = 1.5e+23f;
    public const float UPPER_FLIGHT_BURST_SPEED_LIMIT =  1e+5f;

    public const float WALK_SPEED = 333f;
    public const float AERO_FLIGHT_SPEED = 320f;
    public const float UPPER_FLIGHT_SPEED = 50000;
    private static float upperSpeedLimit = 1.11112e+23f;
    private static float burstSpeedLimit = 1.5e+11f;
    public static float currentSpeed = 4400f;

    private static readonly float speedMultiplier = 148f;
    private static readonly float SlowSpeedMultiplier = 148f;

    public static bool reduceSpeed;

    /// <summary>
    /// A speed below upperSpeedLimit is taken as is. Below burstSpeedLimit it is taken but flagged
    /// for reduction, and above it the speed is clamped to burstSpeedLimit and flagged. A speed
    /// exactly equal to burstSpeedLimit changes nothing.
    /// </summary>
    public static void SetSpeed(float speed)
    {
        if (speed < upperSpeedLimit)
            currentSpeed = speed;
        else if (speed < burstSpeedLimit)
        {
            currentSpeed = speed;
            reduceSpeed = true;
        }
        else if (speed > burstSpeedLimit)
        {
            currentSpeed = burstSpeedLimit;
            reduceSpeed = true;
        }
    }

    /// <summary>
    /// Re-applies SetSpeed while the flag is set. The flag clears only once currentSpeed is under
    /// upperSpeedLimit.
    /// </summary>
    public static void SpeedCheck()
    {
        if (reduceSpeed)
        {
            SetSpeed(currentSpeed);
            if (currentSpeed < upperSpeedLimit) reduceSpeed = false;
        }
    }

    //Use if you want to be able to exceed the speed limit for a time
    public static void SetSpeed(float speed, float limit, float burstLimit)
    {
        upperSpeedLimit = limit;
        burstSpeedLimit = burstLimit;
        SetSpeed(speed);
    }

    /// <summary>
    /// The burst limit is twenty times the limit, so a limit of 320 gives 6400.
    /// </summary>
    public static void SetSpeed(float speed, float limit)
    {
        upperSpeedLimit = limit;
        burstSpeedLimit = limit*20;
        SetSpeed(speed);
    }

    public static void SetUpperSpeedLimit(float limit)
    {
        upperSpeedLimit = limit;
        burstSpeedLimit = limit*20;
    }

    /// <summary>
    /// Both multipliers are 148, so 4400 becomes 651200. No limit is applied here.
    /// </summary>
    public static float IncSpeedf() 
    {
        if (currentSpeed > 150) currentSpeed *= speedMultiplier;
        else currentSpeed *= SlowSpeedMultiplier;
        
        return currentSpeed; 
    }

    public static float DecSpeedf() 
    {
        if (currentSpeed > 150) currentSpeed /= speedMultiplier;
        else currentSpeed /= SlowSpeedMultiplier;

        return currentSpeed;
    }

    public static float GetCurrentSpeedf() => currentSpeed;

    public static float GetCurrentSpeedMultiplierf() => speedMultiplier;


}
