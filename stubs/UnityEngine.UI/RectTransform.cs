// Stand-in for UnityEngine.RectTransform and RectTransformUtility (Unity is not on this machine): the
// rectangle is laid out from the parent's rect by anchors, pivot and sizeDelta; anchoredPosition is
// localPosition measured from the anchors; a change of size is sent as OnRectTransformDimensionsChange.
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100, 100);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        public Vector2 anchorMin { get => m_AnchorMin; set => Layout(ref m_AnchorMin, value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Layout(ref m_AnchorMax, value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Layout(ref m_SizeDelta, value); }
        public Vector2 pivot { get => m_Pivot; set => Layout(ref m_Pivot, value); }

        public Vector2 anchoredPosition
        {
            get => (Vector2)localPosition - AnchorPoint;
            set => localPosition = new Vector3(AnchorPoint.x + value.x, AnchorPoint.y + value.y, localPosition.z);
        }

        public Rect rect
        {
            get
            {
                var size = Vector2.Scale(ParentRect.size, m_AnchorMax - m_AnchorMin) + m_SizeDelta;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        Rect ParentRect => parent is RectTransform p ? p.rect : default;

        // Where the pivot sits in the parent when anchoredPosition is zero.
        Vector2 AnchorPoint
        {
            get
            {
                var r = ParentRect;
                return r.min + Vector2.Scale(r.size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
            }
        }

        // Sets a layout value keeping anchoredPosition, and tells the UI below of a new size.
        void Layout(ref Vector2 field, Vector2 value)
        {
            var position = anchoredPosition;
            var before = rect;
            field = value;
            anchoredPosition = position;
            if (rect != before)
                foreach (var c in GetComponentsInChildren<UIBehaviour>())
                    if (c.isActiveAndEnabled) EngineLoop.Call(c, "OnRectTransformDimensionsChange");
        }

        // Bottom left, top left, top right, bottom right.
        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            var r = rect;
            fourCornersArray[0] = TransformPoint(new Vector3(r.xMin, r.yMin));
            fourCornersArray[1] = TransformPoint(new Vector3(r.xMin, r.yMax));
            fourCornersArray[2] = TransformPoint(new Vector3(r.xMax, r.yMax));
            fourCornersArray[3] = TransformPoint(new Vector3(r.xMax, r.yMin));
        }
    }

    public static class RectTransformUtility
    {
        // The screen point's ray (straight into the screen when there is no camera, as for an overlay
        // canvas) meets the rect's plane there.
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            var ray = cam == null ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100), Vector3.forward) : cam.ScreenPointToRay(screenPoint);
            var normal = rect.rotation * Vector3.back;
            float along = Vector3.Dot(ray.direction, normal);
            float distance = along == 0 ? -1 : Vector3.Dot(rect.position - ray.origin, normal) / along;
            worldPoint = distance < 0 ? Vector3.zero : ray.GetPoint(distance);
            return distance >= 0;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            bool hit = ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world);
            localPoint = hit ? (Vector2)rect.InverseTransformPoint(world) : Vector2.zero;
            return hit;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) =>
            ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out var local) && rect.rect.Contains(local);
    }
}
