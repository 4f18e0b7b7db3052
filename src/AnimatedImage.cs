/*
 * Draws one cell of a square sprite-sheet grid held in tex as a UI quad, and plays the cells in
 * sequence. Animate restarts the anim coroutine, which each frame writes the grid size and cell
 * index into order, the blend fraction into prg and the smooth flag, then marks vertices dirty so
 * OnPopulateMesh rebuilds the quad with UVs shifted to that cell. In smooth mode the previous cell
 * is drawn opaque and the current one over it with alpha prg, a crossfade. A non-looping run ends
 * on the last cell, optionally waits, then raises onEnd.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
public class AnimatedImage : MaskableGraphic
{
    /// <summary>
    /// Starts as an empty delegate so onEnd() can be invoked without a null check; ClearEndEvent
    /// restores that state.
    /// </summary>
    public event Action onEnd = () => { };
    public override Texture mainTexture
    {
        get { return tex; }
    }
    public void ClearEndEvent()
    {
        onEnd = () => { };
    }
    (int, int) order = (4, 0);
    float prg;
    bool smooth = false;
    public bool needSmooth;
    public Texture2D tex;
    /// <summary>
    /// Sets needSmooth only; smooth itself is recomputed every frame by anim.
    /// </summary>
    public void Init(bool smooth, Texture2D tex)
    {
        this.tex = tex;
        needSmooth = smooth;
    }
    public void Init((int,int) order)
    {
        this.order = order;
    }
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        vh.Clear();
        Rect r = rectTransform.rect;
        float dt = 1f / order.Item1;
        if (smooth)
        {
            Vector2 dd = new Vector2(dt * ((order.Item2 - 1) % order.Item1), -dt * ((order.Item2 - 1) / order.Item1));
            Color col = color;
            col.a = 1;
            vh.AddVert(new UIVertex() { color = col, position = new Vector3(-r.width / 2, -r.height / 2), uv0 = new Vector2(0, 1 - dt) + dd });
            vh.AddVert(new UIVertex() { color = col, position = new Vector3(-r.width / 2, r.height / 2), uv0 = new Vector2(0, 1) + dd });
            vh.AddVert(new UIVertex() { color = col, position = new Vector3(r.width / 2, r.height / 2), uv0 = new Vector2(dt, 1) + dd });
            vh.AddVert(new UIVertex() { color = col, position = new Vector3(r.width / 2, -r.height / 2), uv0 = new Vector2(dt, 1 - dt) + dd });
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(0, 2, 3);

            col.a = prg;
            dd = new Vector2(dt * (order.Item2 % order.Item1), -dt * (order.Item2 / order.Item1));
            vh.AddVert(new UIVertex() { color = col, position = new Vector3(-r.width / 2, -r.height / 2), uv0 = new Vector2(0, 1 - dt) + dd });
            vh.AddVert(new UIVertex() { color = col, position = new Vector3(-r.width / 2, r.height / 2), uv0 = new Vector2(0, 1) + dd });
            vh.AddVert(new UIVertex() { color = col, position = new Vector3(r.width / 2, r.height / 2), uv0 = new Vector2(dt, 1) + dd });
            vh.AddVert(new UIVertex() { color = col, position = new Vector3(r.width / 2, -r.height / 2), uv0 = new Vector2(dt, 1 - dt) + dd });
            vh.AddTriangle(4, 5, 6);
            vh.AddTriangle(4, 6, 7);
        }
        else
        {
            // Example: with 4 cells per side and index 6, column 2 and row 1 give dd (0.5, -0.25),
            // so UVs span (0.5, 0.5) to (0.75, 0.75).
            Vector2 dd = new Vector2(dt * (order.Item2 % order.Item1), -dt * (order.Item2 / order.Item1));
            vh.AddVert(new UIVertex() { color = color, position = new Vector3(-r.width / 2, -r.height / 2), uv0 = new Vector2(0, 1 - dt) + dd });
            vh.AddVert(new UIVertex() { color = color, position = new Vector3(-r.width / 2, r.height / 2), uv0 = new Vector2(0, 1) + dd });
            vh.AddVert(new UIVertex() { color = color, position = new Vector3(r.width / 2, r.height / 2), uv0 = new Vector2(dt, 1) + dd });
            vh.AddVert(new UIVertex() { color = color, position = new Vector3(r.width / 2, -r.height / 2), uv0 = new Vector2(dt, 1 - dt) + dd });
            vh.AddTriangle(0, 1, 2);
            vh.AddTriangle(0, 2, 3);
        }
    }
    Coroutine corut;
    IEnumerator anim(bool loop, int tiles, int elemCounts, float time, float additTime)
    {
        do
        {
            float timer = 0;
            float delta = 0;
            float grp = 0;
            int cl = 0;
            while (timer < time)
            {
                // Crossfading is used only when frames are shorter than one cell's duration;
                // otherwise cells switch without blending.
                smooth = needSmooth && Time.smoothDeltaTime < time / elemCounts;
                delta = timer / time;
                // Example: time 1, elemCounts 8 and timer 0.3 give grp 2.4, cell 2 and blend 0.4.
                grp = delta / (1f / elemCounts);
                cl = Mathf.FloorToInt(grp);
                order = (tiles, cl);
                prg = grp - cl;
                SetVerticesDirty();
                timer += Time.deltaTime;
                yield return null;
            }
        } while (loop);
        smooth = false;
        order = (tiles, elemCounts - 1);
        SetVerticesDirty();
        if(additTime>0.05f) yield return new WaitForSecondsRealtime(additTime);
        // Cleared before onEnd so a handler that calls Animate does not stop this coroutine.
        corut = null;
        onEnd();
    }
    public void Animate(bool loop, int tiles, int elementsCount, float time, float additTime = 0)
    {
        if (corut != null)
        {
            StopCoroutine(corut);
            corut = null;
        }
        SetMaterialDirty();
        SetVerticesDirty();
        corut = StartCoroutine(anim(loop, tiles, elementsCount, time, additTime));
    }
}
