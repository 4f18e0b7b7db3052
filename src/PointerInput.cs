/*
 * Samples the mouse X and Y axes into static fields for other code to read later in the frame.
 */
using UnityEngine;
public static class PointerInput
{
    public static float horizontalDelta, verticalDelta;

    public static void GetRotationInput()
    {
        horizontalDelta = Input.GetAxis("Mouse X");
        verticalDelta = Input.GetAxis("Mouse Y");
    }
}
