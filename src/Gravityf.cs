/*
 * Holds a global strong-gravity flag, true by default, and a reference object whose world position
 * serves as the scene's centre of mass. GetSceneCenterOfMass needs SetCenterOfMassObject to have
 * been called first.
 */
using UnityEngine;

public static class Gravityf
{
    public static bool gravityStrong = true;
    static Vector3 CenterOfMassf;
    static GameObject placeOfMass;
    public static bool IsStrong()
    {
        return gravityStrong;
    }

    public static void SetGravityStrong(bool flag)
    {
        gravityStrong = flag;
    }

    public static void ToggleGravity()
    {
        gravityStrong = !gravityStrong;            
    }
    // Centre of Mass , e.g. SkyQube
    public static void SetCenterOfMassObject(GameObject place)
    {
        placeOfMass = place;
    }

    public static Vector3 GetSceneCenterOfMass()
    {
        return placeOfMass.transform.position;
    }
    
}
