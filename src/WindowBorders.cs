/*
 * Draws a coloured frame of width borderWidth just outside its RectTransform's rect. It is built
 * as four quads, one per side, textured from the sprite taken from GlobalLoader. Init must run
 * first: it sets the colour and sprite and stretches the object over its parent. The mesh is
 * rebuilt whenever the rect changes size, because every vertex position depends on the rect's
 * width, height and pivot.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindowBorders : MaskableGraphic
{
    Color borderCol = Color.grey;
    Sprite border;
    Sprite bar;
    float borderWidth = 10f;
    /// <summary>
    /// Falls back to Unity's white texture when no sprite has been assigned.
    /// </summary>
    public override Texture mainTexture => border == null ? s_WhiteTexture : border.texture;
    public void Init(Color borderCol, RectTransform parent)
    {
        // Raycasting is turned off so the frame never blocks clicks on the window beneath it.
        // Stretched anchors with a zero sizeDelta make it exactly cover the parent.
        raycastTarget = false;
        this.borderCol = borderCol;
        GlobalLoader l = Sing<GlobalLoader>.get;
        border = l.borders;
        bar = l.bar;
        transform.SetParent(parent, false);
        rectTransform.anchorMax = Vector2.one;
        rectTransform.anchorMin = Vector2.zero;
        rectTransform.sizeDelta = new Vector2();
    }

    /// <summary>
    /// Vertices are placed relative to the pivot. With a 200×100 rect and a centred pivot, pivot1
    /// is (100,0) and pivot2 is (0,50). Vertex 0 is then the inner corner (-100,-50), and vertex 1
    /// is pushed outward by borderWidth to (-110,-60).
    /// </summary>
    void CreateBorders(VertexHelper vh)
    {
        // Clearing first means startId is 0 and the triangle indices below address exactly these
        // 16 vertices.
        vh.Clear();
        
        var startId = vh.currentVertCount;
        UIVertex[] verts = new UIVertex[16];
        // The right and top edges use +pivot1 and +pivot2, which match the rect's edges when the
        // pivot is centred.
        Vector3 pivot1 = Vector3.right * (rectTransform.pivot.x * rectTransform.rect.width);
        Vector3 pivot2 = Vector3.up * (rectTransform.pivot.y * rectTransform.rect.height);
        Color col = borderCol;
        Vector2[] borderSprite = border.uv;
        // Vertices 0–3 are the left side: inner and outer bottom-left, then inner and outer
        // top-left.
        verts[0].color = col;
        verts[0].position = new Vector3(0, 0) - pivot1 - pivot2;
        verts[0].uv0 = borderSprite[3];
        verts[1].color = col;
        verts[1].position = new Vector3(-borderWidth, -borderWidth) - pivot1 - pivot2;
        verts[1].uv0 = borderSprite[2];
        verts[2].color = col;
        verts[2].position = new Vector3(0, 0) - pivot1 + pivot2;
        verts[2].uv0 = borderSprite[1];
        verts[3].color = col;
        verts[3].position = new Vector3(-borderWidth, borderWidth) - pivot1 + pivot2;
        verts[3].uv0 = borderSprite[0];
        // Vertices 4–7 are the top side, running from the top-left corner to the top-right corner.
        verts[4].color = col;
        verts[4].position = new Vector3(0, 0) - pivot1 + pivot2;
        verts[4].uv0 = borderSprite[3];
        verts[5].color = col;
        verts[5].position = new Vector3(-borderWidth, borderWidth) - pivot1 + pivot2;
        verts[5].uv0 = borderSprite[2];
        verts[6].color = col;
        verts[6].position = new Vector3(borderWidth, borderWidth) + pivot1 + pivot2;
        verts[6].uv0 = borderSprite[0];
        verts[7].color = col;
        verts[7].position = new Vector3(0, 0) + pivot1 + pivot2;
        verts[7].uv0 = borderSprite[1];

        // Vertices 8–11 are the right side, and 12–15 are the bottom side. Each group pairs an
        // inner corner with the same corner offset by borderWidth.
        verts[9].color = col;
        verts[9].position = new Vector3(borderWidth, borderWidth) + pivot1 + pivot2;
        verts[9].uv0 = borderSprite[0];
        verts[8].color = col;
        verts[8].position = new Vector3(0, 0) + pivot1 + pivot2;
        verts[8].uv0 = borderSprite[1];
        verts[10].color = col;
        verts[10].position = new Vector3(0, 0) + pivot1 - pivot2;
        verts[10].uv0 = borderSprite[3];
        verts[11].color = col;
        verts[11].position = new Vector3(borderWidth, -borderWidth) + pivot1 - pivot2;
        verts[11].uv0 = borderSprite[2];
        verts[12].color = col;
        verts[12].position = new Vector3(0, 0) - pivot1 - pivot2;
        verts[12].uv0 = borderSprite[1];
        verts[13].color = col;
        verts[13].position = new Vector3(-borderWidth, -borderWidth) - pivot1 - pivot2;
        verts[13].uv0 = borderSprite[0];
        verts[14].color = col;
        verts[14].position = new Vector3(0, 0) + pivot1 - pivot2;
        verts[14].uv0 = borderSprite[3];
        verts[15].color = col;
        verts[15].position = new Vector3(borderWidth, -borderWidth) + pivot1 - pivot2;
        verts[15].uv0 = borderSprite[2];

        Utils.Modify(verts, x => vh.AddVert(x));
        // Each side is two triangles over its four vertices, in the order the group was filled
        // above.
        vh.AddTriangle(startId + 1, startId + 3, startId + 2);
        vh.AddTriangle(startId + 1, startId + 2, startId);
        vh.AddTriangle(startId + 4, startId + 5, startId + 6);
        vh.AddTriangle(startId + 4, startId + 6, startId + 7);

        vh.AddTriangle(startId + 10, startId + 8, startId + 9);
        vh.AddTriangle(startId + 10, startId + 9, startId + 11);
        vh.AddTriangle(startId + 13, startId + 12, startId + 14);
        vh.AddTriangle(startId + 13, startId + 14, startId + 15);

    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        CreateBorders(vh);
    }

    /// <summary>
    /// Size changes move every vertex, so the mesh and material are marked dirty to be rebuilt.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        this.SetVerticesDirty();
        this.SetMaterialDirty();
    }
}
