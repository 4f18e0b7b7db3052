/*
 * Sets up the view, then vehicles from the given group, then movement for the current vehicle, and
 * locks and hides the cursor.
 */
using UnityEngine;

public class CFOFramework
{
    public static void InitFramework(GameObject transportAndAvatars)
    {
        CFO.CFOPlayerViewf.InitView();
        OC.Vehicles.InitVehicles(transportAndAvatars);
        CFO.CFOPlayerMovef.InitMove(OC.Vehicles.currentVehicle);
        Cursor.visible = false;
        Cursor.lockState = CursorLockMode.Locked;
    }
}
