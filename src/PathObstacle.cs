using UnityEngine;

/// <summary>
/// A box that blocks its PathFinder's grid while enabled. It registers again whenever it has moved,
/// since the finder reads obstacle positions only when told of a change.
/// </summary>
public class PathObstacle : MonoBehaviour
{
    public PathFinder path;
    public Vector3 extents = new Vector3(0.5f, 0.5f, 0.5f);
    private Vector3 registeredPos;

    private void OnEnable()
    {
        Register();
    }

    private void Update()
    {
        if (transform.position != registeredPos) Register();
    }

    private void Register()
    {
        registeredPos = transform.position;
        path.AddObstacle(this, extents);
    }

    private void OnDisable()
    {
        path.RemoveObstacle(this);
    }
}
