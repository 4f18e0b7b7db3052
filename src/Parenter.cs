using UnityEngine;

/// <summary>
/// Moves its object under another transform and later back under the parent it had before, or to
/// the scene root when it already lay inside the new parent.
/// </summary>
public class Parenter : MonoBehaviour
{
    Transform prevParent;
    bool parented;

    public void SetParent(Transform parent)
    {
        if (!parented)
            prevParent = transform.parent != null && transform.parent.IsChildOf(parent) ? null : transform.parent;
        parented = true;
        transform.SetParent(parent, true);
    }

    public void ResetParent()
    {
        parented = false;
        transform.SetParent(prevParent, true);
    }
}
