using UnityEngine;

/// <summary>
/// A box that never moves and blocks its PathFinder's grid until destroyed. It registers in Start,
/// after the finder has built its grid in Awake.
/// </summary>
public class StaticObstacle : MonoBehaviour
{
    public PathFinder path;
    public Vector3 extents = new Vector3(0.5f, 0.5f, 0.5f);

    private void Start()
    {
        path.AddStaticObstacle(this, extents);
    }

    private void OnDestroy()
    {
        path.RemoveStaticObstacle(this);
    }
}
