// Stand-in for UnityEngine.UI's Graphic, MaskableGraphic, VertexHelper, UIVertex and GraphicRaycaster
// (Unity is not on this machine): a graphic holds its color and material and builds its mesh through
// OnPopulateMesh when its vertices are set dirty; nothing is drawn. The raycaster hits the graphics of
// its canvas under a screen point.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public struct UIVertex
    {
        public Vector3 position;
        public Color32 color;
        public Vector4 uv0;
    }
}

namespace UnityEngine.UI
{
    public class VertexHelper
    {
        readonly List<UIVertex> vertices = new List<UIVertex>();
        readonly List<int> indices = new List<int>();

        public int currentVertCount => vertices.Count;

        public void Clear() { vertices.Clear(); indices.Clear(); }
        public void AddVert(UIVertex v) => vertices.Add(v);
        public void AddVert(Vector3 position, Color32 color, Vector4 uv0) => AddVert(new UIVertex { position = position, color = color, uv0 = uv0 });
        public void AddTriangle(int idx0, int idx1, int idx2) => indices.AddRange(new[] { idx0, idx1, idx2 });
    }

    [RequireComponent(typeof(RectTransform), typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        protected static Texture2D s_WhiteTexture = White();
        readonly VertexHelper mesh = new VertexHelper();
        Texture canvasTexture;

        [SerializeField] protected Color m_Color = Color.white;
        [SerializeField] protected Material m_Material;

        public virtual Color color { get => m_Color; set { if (m_Color == value) return; m_Color = value; SetVerticesDirty(); } }
        public virtual Material material { get => m_Material; set { m_Material = value; SetMaterialDirty(); } }
        public virtual Texture mainTexture => s_WhiteTexture;
        [field: SerializeField] public bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform => transform as RectTransform;
        public Canvas canvas => GetComponentInParent<Canvas>();

        // Graphics are drawn in hierarchy order under their canvas.
        public int depth => canvas == null ? -1 : System.Array.IndexOf(canvas.GetComponentsInChildren<Graphic>(), this);

        static Texture2D White()
        {
            var t = new Texture2D(1, 1, TextureFormat.RGBA32, false);
            t.SetPixel32(0, 0, Color.white);
            return t;
        }

        public Rect GetPixelAdjustedRect() => rectTransform.rect;

        // Unity rebuilds before the canvas is drawn, so fields set after the call are seen: here the
        // mesh of a graphic active on a canvas is rebuilt at the end of the frame.
        public virtual void SetVerticesDirty()
        {
            if (!IsActive() || canvas == null || rebuilding) return;
            rebuilding = true;
            StartCoroutine(Rebuild());
        }

        bool rebuilding;

        System.Collections.IEnumerator Rebuild()
        {
            yield return new WaitForEndOfFrame();
            rebuilding = false;
            mesh.Clear();
            OnPopulateMesh(mesh);
        }

        public virtual void SetMaterialDirty()
        {
            if (IsActive() && canvas != null) canvasTexture = mainTexture;
        }

        // A quad over the rect in the graphic's color.
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            var r = GetPixelAdjustedRect();
            vh.Clear();
            vh.AddVert(new Vector3(r.xMin, r.yMin), color, new Vector2(0, 0));
            vh.AddVert(new Vector3(r.xMin, r.yMax), color, new Vector2(0, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMax), color, new Vector2(1, 1));
            vh.AddVert(new Vector3(r.xMax, r.yMin), color, new Vector2(1, 0));
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(2, 3, 0);
        }
    }

    public abstract class MaskableGraphic : Graphic { }

    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour
    {
        // The raycast-target graphics of this canvas under the point whose canvas groups let raycasts
        // through, the topmost first.
        public void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var canvas = GetComponent<Canvas>();
            var cam = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            var graphics = canvas.GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                var g = graphics[i];
                if (!g.raycastTarget || !g.isActiveAndEnabled || g.canvas != canvas) continue;
                if (!g.GetComponentsInParent<CanvasGroup>().All(x => x.blocksRaycasts)) continue;
                if (RectTransformUtility.RectangleContainsScreenPoint(g.rectTransform, eventData.position, cam))
                    resultAppendList.Add(new RaycastResult { gameObject = g.gameObject, depth = i, sortingOrder = canvas.sortingOrder, screenPosition = eventData.position });
            }
        }
    }
}
