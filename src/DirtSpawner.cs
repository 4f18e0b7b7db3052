using UnityEngine;

/// <summary>
/// Leaves a walker's footprints on washable floors: each step keeps only the shoes' cleanness of
/// the floor under that foot.
/// </summary>
public class DirtSpawner : MonoBehaviour
{
    /// <summary>
    /// Left and right foot, indexed as the walk animation's FeetDown event passes them.
    /// </summary>
    public Transform[] feet;
    public float footRadius = 0.15f;
    private float cleanness = 1f;

    public void Initilize(float shoesCleanness)
    {
        cleanness = shoesCleanness;
    }

    public void Draw(int foot)
    {
        if (Physics.Raycast(feet[foot].position + Vector3.up * 0.1f, Vector3.down, out var hit, 0.5f, Player.normalCastLayer, QueryTriggerInteraction.Ignore)
            && hit.transform.TryGetComponent<WashableFloor>(out var floor))
            floor.Stain(hit.point, footRadius, cleanness);
    }
}
