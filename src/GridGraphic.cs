/*
 * Builds a grid of one-colour lines as a UI mesh. Each vNum entry is a vertical line placed at
 * that fraction of the rect width, counted from the left. Each hNum entry is a horizontal line
 * placed at that fraction of the height, counted from the top. Every line is a quad of four
 * vertices and two triangles, pixelWidth screen pixels thick, and the mesh is rebuilt whenever the
 * rect's size changes.
 */
using UnityEngine;
using UnityEngine.UI;

public class GridGraphic : MaskableGraphic
{
    /// <summary>
    /// Fractions of the width in 0..1; 0 is the left edge.
    /// </summary>
    public float[] vNum;
    /// <summary>
    /// Fractions of the height in 0..1; 0 is the top edge.
    /// </summary>
    public float[] hNum;
    public int pixelWidth = 1;

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        // Marking the vertices dirty makes Unity call OnPopulateMesh again, so the lines follow
        // the new size.
        SetVerticesDirty();
    }


    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        // Clearing drops whatever the base graphic added, so only the grid quads remain.
        vh.Clear();
        var rect = GetPixelAdjustedRect();
        // Converts pixelWidth screen pixels into canvas units; with scaleFactor 2 and a pixel rect
        // as wide as the screen, 1920 / 2 / 1920 * 1 gives 0.5 units, which is one screen pixel.
        var pw = canvas.pixelRect.width / canvas.scaleFactor / Screen.width * pixelWidth;
        var ph = canvas.pixelRect.height / canvas.scaleFactor / Screen.height * pixelWidth;

        // Triangles use absolute vertex indices, so this counter must advance by 4 after each quad
        // and carry on from the vertical loop into the horizontal one.
        int vertInd = 0;
        for (int i = 0; i < vNum.Length; i++)
        {
            // Positions are measured from the rect centre; width 200 with vNum 0.25 gives x = -100
            // + 50 = -50, and the quad spans -50 to -50 + pw along the full height.
            vh.AddVert(new UIVertex()
            {
                color = color,
                position = new Vector3(-rect.width / 2 + vNum[i] * rect.width, -rect.height / 2),
            });
            vh.AddVert(new UIVertex()
            {
                color = color,
                position = new Vector3(-rect.width / 2 + vNum[i] * rect.width, rect.height / 2),
            });
            vh.AddVert(new UIVertex()
            {
                color = color,
                position = new Vector3(-rect.width / 2 + vNum[i] * rect.width + pw, rect.height / 2),
            });
            vh.AddVert(new UIVertex()
            {
                color = color,
                position = new Vector3(-rect.width / 2 + vNum[i] * rect.width + pw, -rect.height / 2)
            });

            // Two triangles over vertices 0-1-2 and 0-2-3 fill the quad.
            vh.AddTriangle(vertInd, vertInd + 1, vertInd + 2);
            vh.AddTriangle(vertInd, vertInd + 2, vertInd + 3);
            vertInd += 4;
        }


        for (int i = 0; i < hNum.Length; i++)
        {
            // Y runs down from the top edge; height 100 with hNum 0.5 gives y = 50 - 50 = 0, and
            // the line's thickness ph extends downward from there.
            vh.AddVert(new UIVertex()
            {
                color = color,
                position = new Vector3(-rect.width / 2, rect.height / 2 - hNum[i] * (rect.height)),
            });
            vh.AddVert(new UIVertex()
            {
                color = color,
                position = new Vector3(rect.width / 2, rect.height / 2 - hNum[i] * (rect.height)),
            });
            vh.AddVert(new UIVertex()
            {
                color = color,
                position = new Vector3(rect.width / 2, rect.height / 2 - hNum[i] * (rect.height) - ph),
            });
            vh.AddVert(new UIVertex()
            {
                color = color,
                position = new Vector3(-rect.width / 2, rect.height / 2 - hNum[i] * (rect.height) - ph),
            });

            vh.AddTriangle(vertInd, vertInd + 1, vertInd + 2);
            vh.AddTriangle(vertInd, vertInd + 2, vertInd + 3);
            vertInd += 4;
        }
    }
}
