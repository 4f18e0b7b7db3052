using UnityEngine;

/// <summary>
/// Outline pass for highlighted items; it draws for the camera the player sets at start.
/// </summary>
public static class OutlinFeature
{
    public static Camera activeCamera;
}
