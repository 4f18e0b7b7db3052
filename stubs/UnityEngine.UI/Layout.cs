// Stand-in for UnityEngine.UI's layout components (Unity is not on this machine): they hold their
// settings.
namespace UnityEngine.UI
{
    public class GridLayoutGroup : EventSystems.UIBehaviour
    {
        [field: SerializeField] public Vector2 cellSize { get; set; } = new Vector2(100, 100);
    }

    public class AspectRatioFitter : EventSystems.UIBehaviour
    {
        [field: SerializeField] public float aspectRatio { get; set; } = 1;
    }
}
