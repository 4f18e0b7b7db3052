/*
 * Draws horizontal lines beside a parent Text as a separate UI graphic. Center alignment puts a
 * bar on each side of the text, Left a single bar to its right, and Right a single bar to its
 * left. UpdateData picks the drawing delegate from line, can resize the Text to its preferred
 * size, and marks the mesh dirty. OnPopulateMesh clears the mesh and runs that delegate, so field
 * changes show only after UpdateData(true) or another rebuild.
 */
using UnityEngine;
using UnityEngine.UI;

public class TextFeature : MaskableGraphic
{
    /// <summary>
    /// Total span of text plus lines; dline = length minus the text width is shared among the bars.
    /// Example: length 200, text width 120 gives dline 80, so each centered bar is 40 long. Text
    /// wider than length makes dline negative and the bars point back toward the text.
    /// </summary>
    public float length = 10;

    /// <summary>
    /// Thickness in screen pixels, turned into canvas units. Example: pixelRect height 1080,
    /// scaleFactor 2 and Screen.height 1080 give 0.5 per pixel, so width 1 is 0.5 units thick.
    /// </summary>
    public int width = 1;

    public bool normalizeText = false;
    [Header("Line")]
    public bool line = false;
    public float indent = 3;
    /// <summary>
    /// Vertical offset of every bar from the graphic's centre line.
    /// </summary>
    public float yindent = 0;
    public enum Alignment
    {
        Left,Center, Right
    }

    public Alignment line_alignment = Alignment.Center;

    private Text text;
    /// <summary>
    /// A no-op by default, so nothing is drawn while line is false.
    /// </summary>
    System.Action<VertexHelper> curract = (a)=> { };

    protected override void Start()
    {
        base.Start();
        // DrawLine reads text without a null check, so enabling line needs a Text on this object's
        // parents.
        text = GetComponentInParent<Text>();
        // Keeps the lines from catching pointer events.
        raycastTarget = false;
        UpdateData(true);
    }

    public void UpdateData(bool updateMesh)
    {
        curract = (a) => { };
        if (normalizeText && text != null)
            text.rectTransform.sizeDelta = new Vector2(text.preferredWidth + 4, text.preferredHeight + 4);

        if (line)
            curract = DrawLine;

        if (updateMesh)
        {
            SetVerticesDirty();
            SetMaterialDirty();
        }
    }

    private void DrawLine(VertexHelper vh)
    {
        Rect rt = text.rectTransform.rect;
        // Half the text width, the offset from centre to each text edge.
        Vector3 gitvector = Vector3.right * rt.width / 2;
        float dline = length - rt.width;

        if (line_alignment == Alignment.Center)
        {
            // Indices are offset by vertices already in the helper; after vh.Clear this is 0.
            int startind = vh.currentVertCount;

            UIVertex[] vertexes = new UIVertex[8];
            Vector3 indentvector = Vector3.right * indent;
            Vector3 widthvector = Vector3.up * ((canvas.pixelRect.height / canvas.scaleFactor) / Screen.height * width) / 2;
            vertexes.Modify((x, y) =>
            {
                vertexes[y].color = color;
            });
            // Each bar is a quad ordered inner bottom, inner top, outer top, outer bottom,
            // matching the two triangles added below.
            vertexes[0].position = -gitvector - indentvector - widthvector + Vector3.up * yindent;
            vertexes[1].position = -gitvector - indentvector + widthvector + Vector3.up * yindent;
            vertexes[2].position = -gitvector - indentvector - Vector3.right * dline / 2 + widthvector + Vector3.up * yindent;
            vertexes[3].position = -gitvector - indentvector - Vector3.right * dline / 2 - widthvector + Vector3.up * yindent;


            vertexes[4].position = gitvector + indentvector - widthvector + Vector3.up * yindent;
            vertexes[5].position = gitvector + indentvector + widthvector + Vector3.up * yindent;
            vertexes[6].position = gitvector + indentvector + widthvector + Vector3.right * dline / 2 + Vector3.up * yindent;
            vertexes[7].position = gitvector + indentvector - widthvector + Vector3.right * dline / 2 + Vector3.up * yindent;

            vertexes.Modify(x => vh.AddVert(x));

            vh.AddTriangle(startind, startind + 1, startind + 2);
            vh.AddTriangle(startind, startind + 2, startind + 3);
            vh.AddTriangle(startind + 4, startind + 5, startind + 6);
            vh.AddTriangle(startind + 4, startind + 6, startind + 7);
        }
        if (line_alignment == Alignment.Left)
        {
            int startind = vh.currentVertCount;

            UIVertex[] vertexes = new UIVertex[4];
            Vector3 indentvector = Vector3.right * indent;
            Vector3 widthvector = Vector3.up * ((canvas.pixelRect.height / canvas.scaleFactor) / Screen.height * width) / 2;
            vertexes.Modify((x, y) => vertexes[y].color = color);

            // A single bar from the right text edge plus indent, running the full dline.
            vertexes[0].position = gitvector + indentvector - widthvector + Vector3.up * yindent;
            vertexes[1].position = gitvector + indentvector + widthvector + Vector3.up * yindent;
            vertexes[2].position = gitvector + indentvector + Vector3.right * dline + widthvector + Vector3.up * yindent;
            vertexes[3].position = gitvector + indentvector + Vector3.right * dline - widthvector + Vector3.up * yindent;


            vertexes.Modify(x => vh.AddVert(x));

            vh.AddTriangle(startind, startind + 1, startind + 2);
            vh.AddTriangle(startind, startind + 2, startind + 3);
            
        }
        if (line_alignment == Alignment.Right)
        {
            int startind = vh.currentVertCount;

            UIVertex[] vertexes = new UIVertex[4];
            Vector3 indentvector = Vector3.right * indent;
            Vector3 widthvector = Vector3.up * ((canvas.pixelRect.height / canvas.scaleFactor) / Screen.height * width) / 2;
            vertexes.Modify((x, y) => vertexes[y].color = color);

            // Mirror of the Left case: one bar running leftward from the left text edge.
            vertexes[0].position = -gitvector - indentvector - widthvector + Vector3.up * yindent;
            vertexes[1].position = -gitvector - indentvector + widthvector + Vector3.up * yindent;
            vertexes[2].position = -gitvector - indentvector - Vector3.right * dline + widthvector + Vector3.up * yindent;
            vertexes[3].position = -gitvector - indentvector - Vector3.right * dline - widthvector + Vector3.up * yindent;


            vertexes.Modify(x => vh.AddVert(x));

            vh.AddTriangle(startind, startind + 1, startind + 2);
            vh.AddTriangle(startind, startind + 2, startind + 3);
        }
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        if (!IsActive())
            return;

        // Clearing drops the base Graphic's default quad, so only the bars are drawn.
        vh.Clear();
        curract(vh);
    }
}
