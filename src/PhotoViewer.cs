/*
 * Shows a horizontal strip of square thumbnails built from sprites, laid out under the first child
 * (pivot), which the scroll wheel shifts within bounds. Each PhotoImage reports pointer down,
 * enter and exit with its index to Select, Highlight and UnHighlight. Selection and highlight
 * icons are reparented onto the chosen thumbnail, and OnSelect and OnHighlight report the index.
 * Highlight changes are applied after a delay, and changes made within that delay collapse into
 * one update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PhotoViewer : MonoBehaviour, IScrollHandler
{
    public int offset = 2;
    public Image selectedIco;
    public Image highlightIco;
    private int current = -1;
    private List<PhotoImage> photos = new List<PhotoImage>();
    private Sprite[] images;
    private Transform pivot;
    private RectTransform selfrect;
    /// <summary>
    /// Index of the selected thumbnail, or -1 when none is selected.
    /// </summary>
    public int selected => current;
    public Action<int> OnSelect, OnHighlight;
    private OSInterface os;

    void Awake()
    {
        os = Sing<OSInterface>.get;
        selfrect = GetComponent<RectTransform>();
        pivot = transform.GetChild(0);
    }

    /// <summary>
    /// Passing -1 hides the icon without raising OnSelect. Any other index must be within photos,
    /// and OnSelect must be assigned because it is invoked directly.
    /// </summary>
    public void Select(int index)
    {
        current = index;
        if (current == -1)
        {
            selectedIco.gameObject.SetActive(false);
        }
        else
        {
            if (!selectedIco.gameObject.activeSelf)
                selectedIco.gameObject.SetActive(true);
            selectedIco.transform.SetParent(photos[current].transform, false);
            selectedIco.transform.localPosition = default;
            OnSelect(current);
        }
    }

    private int prevhighl = -1;
    private bool hlupdated = false;

    private void Highlight(int index)
    {
        prevhighl = index;
        UpdateHightlight();
    }

    /// <summary>
    /// Exits from a thumbnail other than the highlighted one are ignored. Entering B before leaving
    /// A therefore keeps B highlighted.
    /// </summary>
    private void UnHighlight(int index)
    {
        if (prevhighl != index) return;
        prevhighl = -1;
        UpdateHightlight();
    }

    /// <summary>
    /// Only one delayed update runs at a time, and it reads the latest prevhighl. An index past
    /// photos.Count, as can happen after a reload, leaves the icon as it is.
    /// </summary>
    private void UpdateHightlight()
    {
        if (hlupdated) return;
        hlupdated = true;
        Utils.LateStart(1, () => {
            if (prevhighl == -1)
            {
                highlightIco.gameObject.SetActive(false);
            }
            else if(prevhighl < photos.Count)
            {
                var ph = photos[prevhighl];
                highlightIco.gameObject.SetActive(true);
                highlightIco.transform.SetParent(ph.transform, false);
                highlightIco.rectTransform.sizeDelta = default;
                OnHighlight(prevhighl);
            }
            hlupdated = false;
        });
    }

    /// <summary>
    /// The icons move back under the pivot first, so destroying the old thumbnails does not destroy
    /// them. Thumbnails are squares as tall as the viewer. For example, with height 100, offset 2
    /// and three images, the centres are at 50, 152 and 254, and allwidth is 3 * 102 - 2 = 304.
    /// </summary>
    public void LoadImages(Sprite[] sprites)
    {
        selectedIco.transform.SetParent(pivot, false);
        highlightIco.transform.SetParent(pivot, false);
        current = -1;
        photos.Modify(x => Destroy(x.gameObject));
        photos.Clear();
        allwidth = 0;

        Rect org = selfrect.rect;
        Vector3 start = Vector3.right * org.height / 2;

        for (int i = 0; i < sprites.Length; i++)
        {
            allwidth += org.height + offset;
            GameObject obj = new GameObject("image");
            obj.transform.SetParent(pivot, false);
            var img = obj.AddComponent<PhotoImage>();
            // Each new thumbnail becomes the first sibling and is drawn first, so the icons under
            // the pivot render above it.
            img.transform.SetAsFirstSibling();
            photos.Add(img);
            img.Init(sprites[i], i, Select,Highlight, UnHighlight);
            img.rectTransform.sizeDelta = new Vector2(org.height, org.height);
            img.rectTransform.localPosition = start;
            start += Vector3.right * (org.height + offset);
        }

        allwidth -= offset;
    }

    private float allwidth = 0;

    /// <summary>
    /// Wheel movement is scaled by frame time and 4000. The pivot is then held between 0 and minus
    /// right, the clamped overflow of the content past the viewer's width.
    /// </summary>
    public void OnScroll(PointerEventData eventData)
    {

        pivot.transform.localPosition += eventData.scrollDelta.y * Time.smoothDeltaTime * 4000 * Vector3.right;

        if (pivot.transform.localPosition.x > 0)
        {
            pivot.transform.localPosition = Vector3.zero;
        }

        var right = Utils.ZeroClamp(allwidth - selfrect.rect.width);

        if (pivot.transform.localPosition.x < -right)
        {
            pivot.transform.localPosition = new Vector3(-right, 0, 0);
        }
    }

    /// <summary>
    /// A UI graphic that draws its sprite's texture on a single quad and forwards pointer events
    /// with its index.
    /// </summary>
    public class PhotoImage : MaskableGraphic,
        IPointerEnterHandler,
        IPointerExitHandler,
        IPointerDownHandler
    {
        private Sprite sprite;
        private int id;
        private Action<int> sel;
        private Action<int> highl;
        private Action<int> unhighl;

        public override Texture mainTexture => sprite.texture;

        public void Init(Sprite spr, int id, Action<int> select, Action<int> highl, Action<int> unhighl)
        {
            this.id = id;
            sprite = spr;
            this.sel = select;
            this.highl = highl;
            this.unhighl = unhighl;
            this.SetVerticesDirty();
            this.SetMaterialDirty();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            this.sel(id);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            this.highl(id);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            this.unhighl(id);
        }

        /// <summary>
        /// Builds a quad centred on the local origin and sized by the pixel-adjusted rect. It maps
        /// sprite uv entries 2, 0, 1 and 3 to the bottom-left, top-left, top-right and bottom-right
        /// corners. The sprite therefore needs at least four uvs, and Init must run before the
        /// first rebuild.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            UIVertex[] verts = new UIVertex[4];
            verts.Modify((x, y) => verts[y].color = color);
            var rect = GetPixelAdjustedRect();

            Vector3 a = rect.width / 2 * Vector3.right;
            Vector3 b = rect.height / 2 * Vector3.up;

            var uv = sprite.uv;

            verts[0].position = -a - b;
            verts[0].uv0 = uv[2];

            verts[1].position = -a + b;
            verts[1].uv0 = uv[0];

            verts[2].position = a + b;
            verts[2].uv0 = uv[1];

            verts[3].position = a - b;
            verts[3].uv0 = uv[3];

            verts.Modify(x => vh.AddVert(x));

            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(0, 2, 3);
        }

        /// <summary>
        /// Rebuilds the quad whenever the rect is resized.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();
            this.SetVerticesDirty();
        }
    }
}
