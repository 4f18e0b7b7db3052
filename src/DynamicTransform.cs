using UnityEngine;

/// <summary>
/// A pooled empty object in the world: a remembered position that moves with the world's root
/// objects, e.g. when the floating origin shifts them.
/// </summary>
public class DynamicTransform
{
    Transform transform = new GameObject("DynamicTransform").transform;

    public Vector3 position
    {
        get => transform.position;
        set => transform.position = value;
    }
}
