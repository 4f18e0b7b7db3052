/*
 * A UI Graphic that draws a mesh asset in place of the usual quad, stretched to fill the
 * RectTransform, tinted with the Graphic's colour, and also drawn in edit mode. Each rebuild reads
 * the mesh's vertices and triangles afresh.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class TelMask : Graphic
{
    [SerializeField]
    private Mesh msh;
    private Vector3[] v;
    private int[] tris;

    protected override void Start()
    {
        base.Start();
        v = msh.vertices;
        tris = msh.triangles;
    }

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        base.OnPopulateMesh(vh);
        vh.Clear();

        Bounds meshBounds = msh.bounds;
        Rect area = rectTransform.rect;
        // Maps the mesh bounds onto the rect, e.g. a mesh 2 units wide in a 200-pixel rect scales
        // x by 100; z is flattened to 0, and a zero width or height gives an infinite scale.
        Vector3 scale = new Vector3(area.width / meshBounds.size.x, area.height / meshBounds.size.y, 0f);

        v = msh.vertices;
        for (int i = 0; i < v.Length; i++)
        {
            UIVertex vert = new UIVertex();
            vert.color = color;
            // Vertices are scaled but not offset, so the mesh's own origin stays at the rect's
            // pivot.
            vert.position = Vector3.Scale(v[i], scale);
            vh.AddVert(vert);
        }

        tris = msh.triangles;
        // Steps through the index list three at a time, one triangle per step.
        for (int i = 0; i < tris.Length; i += 3)
        {
            vh.AddTriangle(tris[i], tris[i + 1], tris[i + 2]);
        }
    }
}
