/*
 * Draws a rectangular frame borderWidth screen pixels thick around its RectTransform and rebuilds
 * the geometry whenever the rect is resized.
 */
using UnityEngine;
using UnityEngine.UI;

public class BorderUI : MaskableGraphic
{
    public int borderWidth = 1;

    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        this.SetVerticesDirty();
        this.SetMaterialDirty();
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
        Rect rect = base.rectTransform.rect;
        // Position and half extents are rounded to whole units, and the corners are placed around
        // the local origin, which is the pivot, not rect.center.
        base.transform.position = new Vector3(Mathf.RoundToInt(base.rectTransform.position.x), Mathf.RoundToInt(base.rectTransform.position.y));
        Vector3 halfWidth = Mathf.RoundToInt(rect.width / 2f) * Vector3.right;
        Vector3 halfHeight = Mathf.RoundToInt(rect.height / 2f) * Vector3.up;
        // Converts pixels to canvas units: with a 1920-pixel canvas, a scale factor of 2 and a
        // 1920-pixel screen, one pixel of border is 0.5 units.
        Vector3 borderX = base.canvas.pixelRect.width / base.canvas.scaleFactor / Screen.width * this.borderWidth * Vector3.right;
        Vector3 borderY = base.canvas.pixelRect.height / base.canvas.scaleFactor / Screen.height * this.borderWidth * Vector3.up;
        UIVertex[] verts = new UIVertex[8];
        Utils.Modify<UIVertex>(verts, delegate(UIVertex x, int y)
        {
            verts[y].color = this.color;
        });
        // Vertices 0-3 are the outer corners and 4-7 the inner ones, each inset by one border
        // width on both axes.
        verts[0].position = -halfHeight - halfWidth;
        verts[1].position = halfHeight - halfWidth;
        verts[2].position = halfHeight + halfWidth;
        verts[3].position = -halfHeight + halfWidth;
        verts[4].position = -halfHeight - halfWidth + borderX + borderY;
        verts[5].position = halfHeight - halfWidth + borderX - borderY;
        verts[6].position = halfHeight + halfWidth - borderX - borderY;
        verts[7].position = -halfHeight + halfWidth - borderX + borderY;
        Utils.Modify<UIVertex>(verts, delegate(UIVertex x)
        {
            vh.AddVert(x);
        });
        // Two triangles fill each side of the frame, in the order left, top, right, bottom.
        vh.AddTriangle(0, 1, 5);
        vh.AddTriangle(0, 5, 4);
        vh.AddTriangle(5, 1, 2);
        vh.AddTriangle(5, 2, 6);
        vh.AddTriangle(6, 2, 3);
        vh.AddTriangle(6, 3, 7);
        vh.AddTriangle(0, 4, 7);
        vh.AddTriangle(0, 7, 3);
    }
}
