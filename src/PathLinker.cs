using UnityEngine;

/// <summary>
/// A crossing point between walkable areas: it lies on its own PathFinder and leads to the linkers
/// in links, which may lie on other finders. It registers in Awake, before the finders map their
/// links in Start.
/// </summary>
public class PathLinker : MonoBehaviour
{
    public PathFinder path;
    public PathLinker[] links;

    private void Awake()
    {
        path.RegisterLink(this);
    }
}
