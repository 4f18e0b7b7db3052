/*
 * Builds a movable desktop-style window frame on a Unity UI canvas. The frame has a border mesh
 * with a title stripe, an invisible drag bar, a click blocker, and exit, fullscreen and rollup
 * buttons drawn as custom meshes. Initialize must run first: it fetches the singletons and the
 * RectTransform, builds the borders (which create the blocker and drag bar), then the buttons, and
 * then hands itself to every WindowData component on the same object. Clicks on the frame only
 * raise OnSelect, OnExit, OnFullscreen or OnRollup; the selected, rolledup and fullscreen flags
 * change only through SetDataExternal, which forwards changes to the WindowData components and
 * redraws the frame.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class ComputerWindow : MonoBehaviour
{
    /// <summary>
    /// Raised with this window when the Locker blocker or the drag bar gets a left press. The empty
    /// default delegate lets it be invoked with no subscribers and no null check.
    /// </summary>
    public event Action<ComputerWindow> OnSelect = delegate (ComputerWindow a) { };

    /// <summary>
    /// Invisible graphic stretched over the window while the window is not selected. Its mesh is
    /// empty, but it stays a raycast target, so it still catches presses and turns a left press
    /// into a selection request for its window.
    /// </summary>
    public class Locker : MaskableGraphic, IPointerDownHandler
    {
        /// <summary>
        /// The empty default means a press before Init does nothing instead of throwing.
        /// </summary>
        Action<ComputerWindow> onactivate = delegate (ComputerWindow a) { };
        ComputerWindow window;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            onactivate(window);
        }

        public void Init(ComputerWindow wnd, Action<ComputerWindow> onactivate)
        {
            window = wnd;
            this.onactivate = onactivate;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear(); // no mesh
        }
    }

    public DiskData.AppWrapper bindApp;

    ComputerBorders borders;

    /// <summary>
    /// The three flags are written only in SetDataExternal. ComputerBorders reads selected to pick
    /// the border colour, and the fullscreen button reads fullscreen to request the opposite state.
    /// </summary>
    bool selected;
    bool rolledup;
    bool fullscreen;

    OSInterface main;
    RectTransform selfrect;
    GlobalLoader loader;

    /// <summary>
    /// The Locker's RectTransform, handed back by ComputerBorders.Init through its out parameter.
    /// It is toggled in SetDataExternal.
    /// </summary>
    RectTransform blocker;

    public bool destroyable = false;
    /// <summary>
    /// Read only while CreateButtons runs, so it must be set before Initialize. When true, no
    /// fullscreen button is built.
    /// </summary>
    public bool fixedSize = false;
    /// <summary>
    /// Also read only in CreateButtons, so it must be set before Initialize to take effect.
    /// </summary>
    public bool rollable = true;

    public bool startFullscreen = false;

    Image icon;
    Text ictext;
    
    /// <summary>
    /// Every WindowData component on this GameObject, collected in Initialize. SetDataExternal and
    /// OnOpen dereference it, so Initialize must run before them.
    /// </summary>
    WindowData[] wndDats;

    public event Action<ComputerWindow, bool> OnFullscreen = delegate (ComputerWindow a, bool b) { };
    public event Action<ComputerWindow> OnExit = delegate (ComputerWindow a) { };
    public event Action<ComputerWindow, bool> OnRollup = delegate (ComputerWindow a, bool b) { };

    /// <summary>
    /// The old flag values are compared before they are overwritten, so each WindowData is told
    /// only about real changes. For example, rolledup going from false to true calls OnRollup(true)
    /// once, and a second call with true calls nothing. The blocker is active exactly when the
    /// window is not selected, so a press anywhere on an unselected window asks for selection. The
    /// dirty marks rebuild the border mesh so its colour follows the new selected value.
    /// </summary>
    public void SetDataExternal(bool selected, bool rolledup, bool fullscreen)
    {
        this.selected = selected;
        if (this.rolledup != rolledup)
            wndDats.Modify(x => x.OnRollup(rolledup));
        if (this.fullscreen != fullscreen)
            wndDats.Modify(x => x.OnFullScreen(fullscreen));
        this.fullscreen = fullscreen;
        this.rolledup = rolledup;
        blocker.gameObject.SetActive(!this.selected);
        borders.SetVerticesDirty();
        borders.SetMaterialDirty();
    }

    /// <summary>
    /// Receives the offset that ComputerBorders.OnDrag has already corrected to keep the frame on
    /// the desktop, and moves the whole window by it.
    /// </summary>
    private void OnDrag(Vector2 offset)
    {
        transform.position = transform.position + (Vector3)offset;
    }

    /// <summary>
    /// The early return stops repeated calls from stacking a second frame. Full-stretch anchors
    /// with a zero sizeDelta make the border object exactly the window's rect, and CreateBorders
    /// then draws the frame outside that rect.
    /// </summary>
    private void CreateBorder()
    {
        if (borders != null) return;
        GameObject b = new GameObject("borders");
        borders = b.AddComponent<ComputerBorders>();
        b.transform.SetParent(transform, false);

        borders.transform.position = selfrect.transform.position;
        Rect rect = selfrect.rect;

        borders.rectTransform.anchorMax = new Vector2(1, 1);
        borders.rectTransform.anchorMin = new Vector2(0, 0);
        borders.rectTransform.sizeDelta = Vector2.zero;

        // The selection callback is a lambda that reads the OnSelect event each time it runs.
        // Subscribers added after this call are therefore still reached, which would not happen if
        // the delegate were captured now.
        borders.Init(new Color(0, 0.55f, 1), Color.white, selfrect, OnDrag, out blocker, x => OnSelect(x), this);
    }

    /// <summary>
    /// Lays the buttons out from right to left along the title stripe, starting at the top-right
    /// corner. Each button is 27 wide and upborderWidth tall, and position moves one width left
    /// after each. The order is exit, then fullscreen unless fixedSize, then rollup if rollable.
    /// Without borders there is no stripe height, so the method does nothing.
    /// </summary>
    private void CreateButtons()
    {
        if (borders == null) return;
        GameObject ex = new GameObject("exit");
        WindowButton butt = ex.AddComponent<WindowButton>();
        ex.transform.SetParent(borders.gameObject.transform, false);

        Vector3 position = new Vector3();
        // dot and udot are the offsets from the pivot to the right edge and the top edge. With
        // pivot (0.5, 0.5) and a 200x100 rect they are (100, 0) and (0, 50).
        Vector3 dot = Vector3.right * (selfrect.pivot.x * selfrect.rect.width);
        Vector3 udot = Vector3.up * (selfrect.pivot.y * selfrect.rect.height);

        float width = 27;
        float height = borders.upborderWidth;

        butt.rectTransform.anchorMax = new Vector2(1, 1);
        butt.rectTransform.anchorMin = new Vector2(1, 1);
        // The centre is the top-right corner plus half a button up and half a button left. With
        // the example above and a stripe 16 high, that gives (100 - 13.5, 50 + 8) = (86.5, 58),
        // inside the stripe above the rect. The mesh callback draws two quads around the button
        // pivot: a full-size background quad sampled from the bar sprite and a smaller centred
        // icon quad sampled from the exit sprite.
        butt.Init(Color.red, new Color(1, 0.3f, 0.3f), position + udot + dot + 0.5f * (Vector3.up * borders.upborderWidth - Vector3.right * width), new Vector2(width, borders.upborderWidth), loader.exit, (x) =>
        {
            // Triangle indices are offset from the vertex count taken before anything is appended.
            int count = x.currentVertCount;
            Vector2[] vecs = loader.bar.uv;
            Vector2[] vexs = loader.exit.uv;
            RectTransform rn = butt.rectTransform;
            UIVertex[] verts = new UIVertex[8];
            for (int i = 0; i < 4; i++)
            {
                verts[i].color = butt.color;
            }
            // The icon colour is the inverse of the button colour's green channel, applied to all
            // three channels, so a white button gets a black cross and the cross lightens as the
            // highlight tint lowers green.
            Color a = new(1 - butt.color.g, 1 - butt.color.g, 1 - butt.color.g);
            for (int i = 4; i < 8; i++)
            {
                verts[i].color = a;
            }
            Vector3 vee = Vector3.up * rn.pivot.y * height, vec = Vector3.right * rn.pivot.x * width;
            // The icon half-extent is pivot times height divided by 2.3. With pivot 0.5 and height
            // 16 that is about 3.5, so the icon quad is about 7 units square.
            Vector3 v2ee = Vector3.up * rn.pivot.y * height / 2.3f, v2ec = Vector3.right * rn.pivot.x * height / 2.3f;
            // Vertices 0 to 3 run bottom-left, top-left, top-right, bottom-right, and the icon
            // vertices 4 to 7 follow the same order. The UV lines below map each corner to the
            // sprite's uv entries with one fixed index pattern.
            verts[0].position = new Vector3(0, 0) - vee - vec;
            verts[1].position = new Vector3(0, 0) + vee - vec;
            verts[2].position = new Vector3(0, 0) + vee + vec;
            verts[3].position = new Vector3(0, 0) - vee + vec;

            verts[4].position = new Vector3(0, 0) - v2ee - v2ec;
            verts[5].position = new Vector3(0, 0) + v2ee - v2ec;
            verts[6].position = new Vector3(0, 0) + v2ee + v2ec;
            verts[7].position = new Vector3(0, 0) - v2ee + v2ec;

            verts[0].uv0 = vecs[2];
            verts[1].uv0 = vecs[0];
            verts[2].uv0 = vecs[1];
            verts[3].uv0 = vecs[3];

            verts[4].uv0 = vexs[2];
            verts[5].uv0 = vexs[0];
            verts[6].uv0 = vexs[1];
            verts[7].uv0 = vexs[3];

            verts.Modify(y => x.AddVert(y));
            // These indices assume the eight vertices were appended in array order. Two triangles
            // fan from the first corner of each quad.
            x.AddTriangle(count, count + 1, count + 2);
            x.AddTriangle(count, count + 2, count + 3);

            x.AddTriangle(count + 4, count + 5, count + 6);
            x.AddTriangle(count + 4, count + 6, count + 7);
        }, () => {
            // The exit button only raises OnExit; nothing here destroys the window.
            OnExit(this);
        });
        position += -Vector3.right * width;

        if (!fixedSize)
        {
            GameObject full = new GameObject("fullscreen");
            full.transform.SetParent(borders.gameObject.transform, false);
            WindowButton fullscr = full.AddComponent<WindowButton>();

            fullscr.rectTransform.anchorMax = new Vector2(1, 1);
            fullscr.rectTransform.anchorMin = new Vector2(1, 1);
            // This uses the Init overload without colours, so the labelBase keeps its own
            // highlight and pressed colours.
            fullscr.Init(position + udot + dot + 0.5f * (Vector3.up * borders.upborderWidth - Vector3.right * width), new Vector2(width, borders.upborderWidth), loader.fullscreen, (x) =>
            {
                int count = x.currentVertCount;
                Vector2[] vecs = loader.bar.uv;
                Vector2[] vexs = loader.fullscreen.uv;
                RectTransform rn = fullscr.rectTransform;
                UIVertex[] verts = new UIVertex[8];
                for (int i = 0; i < 4; i++)
                {
                    verts[i].color = fullscr.color;
                }
                for (int i = 4; i < 8; i++)
                {
                    verts[i].color = Color.black;
                }
                Vector3 vee = Vector3.up * rn.pivot.y * height, vec = Vector3.right * rn.pivot.x * width;
                // The divisor 2.8 makes this icon smaller than the exit cross: a half-extent of
                // about 2.9 for a 16-high button.
                Vector3 v2ee = Vector3.up * rn.pivot.y * height / 2.8f, v2ec = Vector3.right * rn.pivot.x * height / 2.8f;
                verts[0].position = new Vector3(0, 0) - vee - vec;
                verts[1].position = new Vector3(0, 0) + vee - vec;
                verts[2].position = new Vector3(0, 0) + vee + vec;
                verts[3].position = new Vector3(0, 0) - vee + vec;

                verts[4].position = new Vector3(0, 0) - v2ee - v2ec;
                verts[5].position = new Vector3(0, 0) + v2ee - v2ec;
                verts[6].position = new Vector3(0, 0) + v2ee + v2ec;
                verts[7].position = new Vector3(0, 0) - v2ee + v2ec;

                verts[0].uv0 = vecs[2];
                verts[1].uv0 = vecs[0];
                verts[2].uv0 = vecs[1];
                verts[3].uv0 = vecs[3];

                verts[4].uv0 = vexs[2];
                verts[5].uv0 = vexs[0];
                verts[6].uv0 = vexs[1];
                verts[7].uv0 = vexs[3];

                verts.Modify(y => x.AddVert(y));
                x.AddTriangle(count, count + 1, count + 2);
                x.AddTriangle(count, count + 2, count + 3);

                x.AddTriangle(count + 4, count + 5, count + 6);
                x.AddTriangle(count + 4, count + 6, count + 7);
            }, () => {
                // Requests the opposite of the current state. The fullscreen flag itself changes
                // only when SetDataExternal is called.
                OnFullscreen(this, !fullscreen);
            });
            position += -Vector3.right * width;
        }
        if (rollable)
        {
            GameObject full = new GameObject("rollup");
            full.transform.SetParent(borders.gameObject.transform, false);
            WindowButton fullscr = full.AddComponent<WindowButton>();

            fullscr.rectTransform.anchorMax = new Vector2(1, 1);
            fullscr.rectTransform.anchorMin = new Vector2(1, 1);
            // A fixed half-height multiplier for the rollup icon. With pivot 0.5 the icon is 0.7
            // tall and about 6.7 wide (16 / 2.4 per half), a thin horizontal bar.
            float hght = 0.7f;
            fullscr.Init(position + udot + dot + 0.5f * (Vector3.up * borders.upborderWidth - Vector3.right * width), new Vector2(width, borders.upborderWidth), loader.rollup, (x) =>
            {
                int count = x.currentVertCount;
                Vector2[] vecs = loader.bar.uv;
                Vector2[] vexs = loader.rollup.uv;
                RectTransform rn = fullscr.rectTransform;
                UIVertex[] verts = new UIVertex[8];
                for (int i = 0; i < 4; i++)
                {
                    verts[i].color = fullscr.color;
                }
                for (int i = 4; i < 8; i++)
                {
                    verts[i].color = new Color(0.2f, 0.2f, 0.2f);
                }
                Vector3 vee = Vector3.up * rn.pivot.y * height, vec = Vector3.right * rn.pivot.x * width;
                Vector3 v2ee = Vector3.up * rn.pivot.y * hght, v2ec = Vector3.right * rn.pivot.x * height / 2.4f;
                verts[0].position = new Vector3(0, 0) - vee - vec;
                verts[1].position = new Vector3(0, 0) + vee - vec;
                verts[2].position = new Vector3(0, 0) + vee + vec;
                verts[3].position = new Vector3(0, 0) - vee + vec;

                verts[4].position = new Vector3(0, 0) - v2ee - v2ec;
                verts[5].position = new Vector3(0, 0) + v2ee - v2ec;
                verts[6].position = new Vector3(0, 0) + v2ee + v2ec;
                verts[7].position = new Vector3(0, 0) - v2ee + v2ec;

                verts[0].uv0 = vecs[2];
                verts[1].uv0 = vecs[0];
                verts[2].uv0 = vecs[1];
                verts[3].uv0 = vecs[3];

                verts[4].uv0 = vexs[2];
                verts[5].uv0 = vexs[0];
                verts[6].uv0 = vexs[1];
                verts[7].uv0 = vexs[3];

                verts.Modify(y => x.AddVert(y));
                x.AddTriangle(count, count + 1, count + 2);
                x.AddTriangle(count, count + 2, count + 3);

                x.AddTriangle(count + 4, count + 5, count + 6);
                x.AddTriangle(count + 4, count + 6, count + 7);
            }, () => {
                // Always requests true; this button has no toggle back.
                OnRollup(this, true);
            });
            position += -Vector3.right * width;
        }
    }

    /// <summary>
    /// Only the title icon and label are removed here; the window object and its frame stay.
    /// </summary>
    public void Exit()
    {
        DestroyNamer();
    }

    /// <summary>
    /// Each part is checked separately because the icon exists only when OnOpen received a sprite,
    /// and neither part exists before the first OnOpen.
    /// </summary>
    void DestroyNamer()
    {
        if (icon != null) Destroy(icon.gameObject);
        if (ictext != null) Destroy(ictext.gameObject);
    }

    /// <summary>
    /// Rebuilds the title: the old icon and label are destroyed, an optional 10x10 icon is placed
    /// at the stripe's left, and the label follows it, shifted 10 units right when there is an
    /// icon. Then every WindowData is notified.
    /// </summary>
    public void OnOpen(Sprite ico, string text)
    {
        DestroyNamer();
        Rect rect = selfrect.rect;

        Vector3 added = new Vector3();

        if (ico != null)
        {
            GameObject go = new GameObject("icon");
            go.transform.SetParent(transform, false);
            icon = go.AddComponent<Image>();
            icon.rectTransform.anchorMax = new Vector2(0, 1);
            icon.rectTransform.anchorMin = new Vector2(0, 1);
            icon.rectTransform.sizeDelta = new Vector2(10, 10);
            // The offsets assume a centred pivot. Up by half the rect height plus half the stripe
            // lands on the stripe's centre line; left by half the width minus half the stripe
            // insets the icon. A 200x100 rect with a 16 stripe gives (-92, 58).
            icon.rectTransform.localPosition = Vector3.up * (rect.height / 2 + borders.upborderWidth / 2) - Vector3.right * (rect.width / 2 - borders.upborderWidth / 2);
            icon.sprite = ico;
            icon.raycastTarget = false;
            added += Vector3.right * 10;
        }

        GameObject go_ = new GameObject("icontext");
        go_.transform.SetParent(transform, false);
        ictext = go_.AddComponent<Text>();
        ictext.rectTransform.anchorMin = new Vector2(0, 1);
        ictext.rectTransform.anchorMax = new Vector2(0, 1);
        ictext.text = text;
        ictext.fontSize = 8;
        ictext.raycastTarget = false;
        ictext.color = new Color(0.1f, 0.1f, 0.1f);
        ictext.font = Sing<GlobalLoader>.@get.deffont;
        ictext.alignment = TextAnchor.MiddleLeft;
        // Sized from the preferred width and height plus 2, which is why text, font and font size
        // are set first.
        ictext.rectTransform.sizeDelta = new Vector2(ictext.preferredWidth + 2, ictext.preferredHeight + 2);
        // Adding half the label width makes its left edge, not its centre, sit at the same inset
        // as the icon. added then pushes it past the icon.
        ictext.rectTransform.localPosition = Vector3.up * (rect.height / 2 + borders.upborderWidth / 2) - Vector3.right * 
            (rect.width / 2 - borders.upborderWidth / 2 - ictext.rectTransform.sizeDelta.x / 2) + added;

        OnOpen();
    }

    public void OnOpen()
    {
        wndDats.Modify(x => x.OnOpen());
    }

    /// <summary>
    /// The order matters. The borders must exist before CreateButtons, which returns early without
    /// them and reads upborderWidth. WindowData components are gathered last, and each gets wnd
    /// assigned before its own Initialize runs, so they see a finished frame.
    /// </summary>
    public void Initialize()
    {
        main = Sing<OSInterface>.@get;
        loader = Sing<GlobalLoader>.@get;

        selfrect = GetComponent<RectTransform>();

        CreateBorder();
        CreateButtons();

        wndDats = GetComponents<WindowData>();

        wndDats.Modify(x => { x.wnd = this; x.Initialize(); });
    }
    
    /// <summary>
    /// Draws the frame as one mesh: left, top, right and bottom strips from the border sprite, plus
    /// a title stripe above the rect from the bar sprite. It also owns the blocker and drag bar,
    /// and it clamps drags to the desktop corners.
    /// </summary>
    public class ComputerBorders : MaskableGraphic
    {
        OSInterface main;
        Sprite border;
        Sprite bar;

        Color borderCol = Color.blue;
        Color stripeCol = Color.white;

        public float borderWidth = 10;
        /// <summary>
        /// Height of the title stripe. The buttons, drag bar, title placement and drag clamp all
        /// read it, so changing it moves all of them together.
        /// </summary>
        public float upborderWidth = 16;

        public override Texture mainTexture
        {
            get => border == null ? s_WhiteTexture : border.texture;
        }

        DragBar dragbar;
        RectTransform parent;

        Action<Vector2> ondrag;

        RectTransform blocker_;

        ComputerWindow window;

        /// <summary>
        /// raycastTarget is switched off so the frame itself never swallows presses meant for
        /// children. The blocker is stretched over this rect and then moved to last sibling through
        /// Utils.LateStart, so it ends up after the buttons added by CreateButtons. That puts it
        /// above them while it is active.
        /// </summary>
        public void Init(Color borderCol, Color backgroundCol, RectTransform parent, Action<Vector2> ondrag, out RectTransform blocker, Action<ComputerWindow> onselect, ComputerWindow wnd)
        {
            inited = true;
            raycastTarget = false;
            window = wnd;

            main = Sing<OSInterface>.@get;
            this.borderCol = borderCol;
            stripeCol = backgroundCol;
            GlobalLoader loader = Sing<GlobalLoader>.@get;
            border = loader.borders;
            bar = loader.bar;
            this.parent = parent;
            this.ondrag = ondrag;
            if (this.ondrag == null) this.ondrag = delegate (Vector2 a) { };

            GameObject go = new GameObject("blocker");
            go.transform.SetParent(transform, false);
            go.transform.localPosition = Vector3.zero;
            Locker bl = go.AddComponent<Locker>();
            bl.Init(window, onselect);
            blocker = bl.rectTransform;
            blocker.anchorMin = new Vector2(0, 0);
            blocker.anchorMax = new Vector2(1, 1);
            blocker.sizeDelta = new Vector2(0, 0);
            blocker_ = blocker;

            Utils.LateStart(1, () => blocker_.SetAsLastSibling());
            CreateDragBar();
        }

        /// <summary>
        /// Moves the drag bounds as if the delta were already applied, then adds a correction from
        /// how far each moved corner would cross the matching OSInterface corner. The resulting
        /// drag keeps the frame on the desktop.
        /// </summary>
        void OnDrag(Vector2 delta)
        {
            Vector3[] main = this.main.GetCorners;
            Vector3[] chit = Utils.GetCorners(rectTransform);
            // The top corner is raised by the stripe height because the stripe sits above the rect
            // and must also stay inside. The side and bottom border widths are not included.
            chit[2].y += upborderWidth;
            chit[2] += new Vector3(delta.x, delta.y);
            chit[0] += new Vector3(delta.x, delta.y);

            Vector3 clampVec = new();
            //bottom-left clamps            
            clampVec += new Vector3(Utils.ZeroClamp(main[0].x - chit[0].x), Utils.ZeroClamp(main[0].y - chit[0].y));
            //top-right clamps
            clampVec += new Vector3(-Utils.ZeroClamp(-main[2].x + chit[2].x), -Utils.ZeroClamp(-main[2].y + chit[2].y));
            ondrag(delta + (Vector2)clampVec);
        }

        /// <summary>
        /// Twenty vertices make five quads: left 0 to 3, top 4 to 7, right 8 to 11, bottom 12 to
        /// 15, and stripe 16 to 19. Outer corners are offset diagonally by borderWidth, so
        /// neighbouring strips meet on mitred edges. Positions are measured from the pivot, so any
        /// pivot works.
        /// </summary>
        private void CreateBorders(VertexHelper vh)
        {
            // After Clear, count is 0, so the indices below are plain 0 to 19.
            vh.Clear();
            int count = vh.currentVertCount;

            UIVertex[] verts = new UIVertex[20];
            Vector3 dot = Vector3.right * (rectTransform.pivot.x * rectTransform.rect.width);
            Vector3 udot = Vector3.up * (rectTransform.pivot.y * rectTransform.rect.height);
            // Grey when the window is not selected. SetDataExternal marks the mesh dirty so this
            // colour is re-evaluated.
            Color boc = window.selected ? borderCol : new Color(0.3f, 0.3f, 0.3f);
            Vector2[] vecs = border.uv;

            verts[0].color = boc;
            verts[0].position = new Vector3(0, 0) - dot - udot;
            verts[0].uv0 = vecs[3];

            verts[1].color = boc;
            verts[1].position = new Vector3(-borderWidth, -borderWidth) - dot - udot;
            verts[1].uv0 = vecs[2];

            verts[2].color = boc;
            verts[2].position = new Vector3(0, 0) - dot + udot + Vector3.up * upborderWidth;
            verts[2].uv0 = vecs[1];

            verts[3].color = boc;
            verts[3].position = new Vector3(-borderWidth, borderWidth) - dot + udot + Vector3.up * upborderWidth;
            verts[3].uv0 = vecs[0];

            verts[4].color = boc;
            verts[4].position = new Vector3(0, 0) - dot + udot + Vector3.up * upborderWidth;
            verts[4].uv0 = vecs[3];

            verts[5].color = boc;
            verts[5].position = new Vector3(-borderWidth, borderWidth) - dot + udot + Vector3.up * upborderWidth;
            verts[5].uv0 = vecs[2];

            verts[6].color = boc;
            verts[6].position = new Vector3(borderWidth, borderWidth) + dot + udot + Vector3.up * upborderWidth;
            verts[6].uv0 = vecs[0];

            verts[7].color = boc;
            verts[7].position = new Vector3(0, 0) + dot + udot + Vector3.up * upborderWidth;
            verts[7].uv0 = vecs[1];

            verts[9].color = boc;
            verts[9].position = new Vector3(borderWidth, borderWidth) + dot + udot + Vector3.up * upborderWidth;
            verts[9].uv0 = vecs[0];

            verts[8].color = boc;
            verts[8].position = new Vector3(0, 0) + dot + udot + Vector3.up * upborderWidth;
            verts[8].uv0 = vecs[1];

            verts[10].color = boc;
            verts[10].position = new Vector3(0, 0) + dot - udot;
            verts[10].uv0 = vecs[3];

            verts[11].color = boc;
            verts[11].position = new Vector3(borderWidth, -borderWidth) + dot - udot;
            verts[11].uv0 = vecs[2];

            verts[12].color = boc;
            verts[12].position = new Vector3(0, 0) - dot - udot;
            verts[12].uv0 = vecs[1];

            verts[13].color = boc;
            verts[13].position = new Vector3(-borderWidth, -borderWidth) - dot - udot;
            verts[13].uv0 = vecs[0];

            verts[14].color = boc;
            verts[14].position = new Vector3(0, 0) + dot - udot;
            verts[14].uv0 = vecs[3];

            verts[15].color = boc;
            verts[15].position = new Vector3(borderWidth, -borderWidth) + dot - udot;
            verts[15].uv0 = vecs[2];

            Vector2[] vecs_ = bar.uv;

            verts[16].color = stripeCol;
            verts[16].position = new Vector3(0, 0) - dot + udot;
            verts[16].uv0 = vecs_[2];

            verts[17].color = stripeCol;
            verts[17].position = new Vector3(0, upborderWidth) - dot + udot;
            verts[17].uv0 = vecs_[0];

            verts[18].color = stripeCol;
            verts[18].position = new Vector3(0, upborderWidth) + dot + udot;
            verts[18].uv0 = vecs_[1];

            verts[19].color = stripeCol;
            verts[19].position = new Vector3(0, 0) + dot + udot;
            verts[19].uv0 = vecs_[3];

            verts.Modify(x => vh.AddVert(x));

            vh.AddTriangle(count + 1, count + 3, count + 2);
            vh.AddTriangle(count + 1, count + 2, count);

            vh.AddTriangle(count + 4, count + 5, count + 6);
            vh.AddTriangle(count + 4, count + 6, count + 7);

            vh.AddTriangle(count + 10, count + 8, count + 9);
            vh.AddTriangle(count + 10, count + 9, count + 11);

            vh.AddTriangle(count + 13, count + 12, count + 14);
            vh.AddTriangle(count + 13, count + 14, count + 15);

            vh.AddTriangle(count + 16, count + 17, count + 18);
            vh.AddTriangle(count + 16, count + 18, count + 19);
        }

        /// <summary>
        /// Invisible strip anchored at top centre and lifted to the stripe's centre line. Init must
        /// come before FitDimensions, which does nothing until inited is set, and FitDimensions
        /// then stretches it to the frame's width and stripe height.
        /// </summary>
        private void CreateDragBar()
        {
            var go = new GameObject("Dragbar");
            go.transform.SetParent(transform, false);
            dragbar = go.gameObject.AddComponent<DragBar>();
            dragbar.rectTransform.anchorMin = new Vector2(0.5f, 1);
            dragbar.rectTransform.anchorMax = new Vector2(0.5f, 1);
            dragbar.rectTransform.localPosition = Vector3.up * (rectTransform.pivot.y * rectTransform.rect.height + upborderWidth / 2);
            dragbar.Init(OnDrag, this, x => window.OnSelect(x));
            dragbar.FitDimensions();
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            CreateBorders(vh);
        }

        bool inited = false;

        /// <summary>
        /// Keeps the drag bar's width and the frame mesh in step with resizes. dragbar is null for
        /// any resize that happens before Init.
        /// </summary>
        protected override void OnRectTransformDimensionsChange()
        {
            base.OnRectTransformDimensionsChange();

            if (dragbar != null)
                dragbar.FitDimensions();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// A fully transparent Graphic still receives pointer events. Left-button drag deltas go to
        /// ComputerBorders.OnDrag, and a left press requests selection of the owning window.
        /// </summary>
        public class DragBar : Graphic, IDragHandler, IPointerDownHandler
        {
            bool inited = false;
            Action<Vector2> ondrag;
            ComputerBorders cmpParent;
            Action<ComputerWindow> onactivate = delegate (ComputerWindow a) { };
            public void Init(Action<Vector2> ondrag, ComputerBorders parent, Action<ComputerWindow> onselect)
            {
                // The guard makes later Init calls no-ops, so the first callbacks stay wired.
                if (inited) return;
                inited = true;
                color = Color.clear;
                this.ondrag = ondrag;
                cmpParent = parent;
                onactivate = onselect;
            }

            public void FitDimensions()
            {
                if (!inited) return;
                rectTransform.sizeDelta = new Vector2(cmpParent.rectTransform.rect.width, cmpParent.upborderWidth);
            }

            public void OnDrag(PointerEventData eventData)
            {
                if (eventData.button != PointerEventData.InputButton.Left) return;
                ondrag(eventData.delta);
            }

            public void OnPointerDown(PointerEventData eventData)
            {
                if (eventData.button != PointerEventData.InputButton.Left) return;
                onactivate(cmpParent.window);
            }
        }
    }
        
    /// <summary>
    /// Its mesh is built entirely by the meshPop callback from its creator. A labelBase added in
    /// Init supplies highlight, pressed colours and the click event.
    /// </summary>
    public class WindowButton : MaskableGraphic
    {
        public override Texture mainTexture
        {
            get => background == null ? s_WhiteTexture : background.texture;
        }

        Sprite background;
        Sprite ico;

        Action<UnityEngine.UI.VertexHelper> meshPop;
        Action onclick;

        labelBase lab;

        bool inited = false;

        /// <summary>
        /// The guard stops a second Init from adding another labelBase and another click listener.
        /// onclick is wired only when it is non-null.
        /// </summary>
        public void Init(Vector3 position, Vector2 size, Sprite ico, Action<UnityEngine.UI.VertexHelper> meshPop, Action onclick)
        {
            if (inited) return;
            inited = true;
            lab = gameObject.AddComponent<labelBase>();
            lab.highlight = true;
            transform.localPosition = position;
            rectTransform.sizeDelta = size;
            background = Sing<GlobalLoader>.@get.bar;
            this.ico = ico;
            this.meshPop = meshPop;
            if (onclick != null)
            {
                lab.OnClick.AddListener(() => { onclick(); });
            }
            SetVerticesDirty();
            SetMaterialDirty();
        }

        /// <summary>
        /// Checks inited first so a repeat call does not overwrite the colours of a button that is
        /// already set up.
        /// </summary>
        public void Init(Color hlightColor, Color pressedCol, Vector3 position, Vector2 size, Sprite ico, Action<UnityEngine.UI.VertexHelper> meshPop, Action onclick)
        {
            if (inited) return;
            Init(position, size, ico, meshPop, onclick);
            lab.hlightColor = hlightColor;
            lab.pressedcolor = pressedCol;
        }

        /// <summary>
        /// Relies on Init having set meshPop before the canvas first rebuilds this graphic. The
        /// callers in CreateButtons call Init right after AddComponent.
        /// </summary>
        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
            meshPop(vh);
        }
    }
}
