/*
 * UI graphic that draws a segmented bar as quads: cells of cellWidth, separated by spacing, run
 * across the rect width. Cells below the progress fraction use the main color, one cell is split
 * into a filled part and a dimmed part, and the remaining cells are dimmed. Each setter stores its
 * value and marks the vertices dirty so Unity rebuilds the mesh, and a rect size change does the
 * same.
 */
using UnityEngine.UI;
using UnityEngine;

public class ProgressBar : MaskableGraphic 
{
    public bool colored = false;

    public float spacing
    {
        get => space;
        set
        {
            space = value;
            SetVerticesDirty();
        }
    }

    public float cellWidth
    {
        get => clwidth;
        set
        {
            clwidth = value;
            SetVerticesDirty();
        }
    }

    public float progress
    {
        get => prog;
        set
        {
            prog = Mathf.Clamp01(value);
            SetVerticesDirty();
        }
    }
    float prog = 0.44f;
    float clwidth = 4f;
    float space = 2f;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        // The background is the main color at 30% brightness, with the original alpha put back
        // because the multiply also scales alpha.
        Color backg = color * 0.3f;
        backg.a = color.a;
        Color mcolor = color;
        if (colored)
        {
            if (progress <= 0.25f)
                mcolor = Color.red * 0.9f;
            else if (progress <= 0.5f)
                mcolor = Color.yellow * 0.9f;
        }
        // Fits as many cell-plus-gap steps as the width allows, plus one; e.g. width 100, cell 4,
        // spacing 2 gives ceil(96/6)+1 = 17 cells.
        int count =  Mathf.CeilToInt((rectTransform.sizeDelta.x - clwidth) /((clwidth + space))) + 1;
        // Subtracting 0.01 keeps filled below count at progress 1 (17 cells gives 16), so the
        // split cell's index stays inside the array.
        int filled = Mathf.FloorToInt((count - 0.01f) * progress);
        float percent = 1.0f / count;
        // part is how much of the split cell is covered: with 17 cells and progress 0.5, filled is
        // 8, 0.5 mod 0.0588 is about 0.0294, so part is about 0.5 and half of cell 8 is colored.
        float part = ((progress % percent) / percent);
        
        // One quad per cell plus one extra, because the split cell is drawn as two quads: a filled
        // left piece and a dimmed right piece.
        var verts = new UIVertex[4 * count + 4];
        var center = new Vector2(rectTransform.sizeDelta.x / 2, 0);
        var halfh = new Vector2(0, rectTransform.sizeDelta.y / 2);
        var gap = Vector2.right * (clwidth + space);
        int ind = 0;
        for (int i = 0; i < filled; i++)
        {
            ind = i * 4;
            verts[ind].color = mcolor;
            verts[ind + 1].color = mcolor;
            verts[ind + 2].color = mcolor;
            verts[ind + 3].color = mcolor;

            verts[ind].position = -center - halfh + gap * i;
            verts[ind + 1].position = -center + halfh + gap * i;
            verts[ind + 2].position = -center + halfh + gap * i + Vector2.right * clwidth;
            verts[ind + 3].position = -center - halfh + gap * i + Vector2.right * clwidth;
        }
        ind = filled * 4;
        verts[ind].color = mcolor;
        verts[ind + 1].color = mcolor;
        verts[ind + 2].color = mcolor;
        verts[ind + 3].color = mcolor;

        verts[ind].position = -center - halfh + gap * filled;
        verts[ind + 1].position = -center + halfh + gap * filled;
        verts[ind + 2].position = -center + halfh + gap * filled + Vector2.right * clwidth * part;
        verts[ind + 3].position = -center - halfh + gap * filled + Vector2.right * clwidth * part;

        int newind = filled + 1;
        ind = newind * 4;
        verts[ind].color = backg;
        verts[ind + 1].color = backg;
        verts[ind + 2].color = backg;
        verts[ind + 3].color = backg;

        verts[ind + 0].position = -center - halfh + gap * filled + Vector2.right * clwidth * part;
        verts[ind + 1].position = -center + halfh + gap * filled + Vector2.right * clwidth * part;
        verts[ind + 2].position = -center + halfh + gap * filled + Vector2.right * clwidth;
        verts[ind + 3].position = -center - halfh + gap * filled + Vector2.right * clwidth;

        for (int i = newind; i < count; i++)
        {
            // Background cells after the split cell sit one quad later in the array (index i*4+4),
            // because the split cell used two quad slots.
            ind = i * 4 + 4;

            verts[ind].color = backg;
            verts[ind + 1].color = backg;
            verts[ind + 2].color = backg;
            verts[ind + 3].color = backg;

            verts[ind].position =  -center - halfh + gap * i;
            verts[ind + 1].position = -center + halfh + gap * i;
            verts[ind + 2].position = -center + halfh + gap * i + Vector2.right * clwidth;
            verts[ind + 3].position = -center - halfh + gap * i + Vector2.right * clwidth;
        }

        Utils.Modify(verts, x => vh.AddVert(x));

        // Two triangles per quad over all count+1 quads, matching the vertex layout built above.
        for (int i = 0; i < count + 1; i++)
        {
            ind = i * 4;
            vh.AddTriangle(ind, ind + 1, ind + 2);
            vh.AddTriangle(ind, ind + 2, ind + 3);
          
        }
    }

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        SetVerticesDirty();
    }
}
