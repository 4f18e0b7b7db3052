/*
 * Tags a scene object with the SurfaceType chosen in the inspector.
 */
using UnityEngine;

public class Surface : MonoBehaviour
{
    public SurfaceType surface;
}
