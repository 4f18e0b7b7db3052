/*
 * Builds a tube mesh that follows a chain of transforms, joining each neighbouring pair with a
 * cubic Bezier curve. Awake, or GetMesh for a rebuild, reads a cross-section ring from two pattern
 * meshes into patternStart and patternEnd. UpdateMesh then sweeps that ring along each curve,
 * blending the start shape into the end shape and orienting it by the tangent and the transforms'
 * right vectors. It stitches the rings into a closed tube and keeps the result in currentMesh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using static WireConnected;

public class BezierWire : MonoBehaviour
{
    /// <summary>
    /// Entry 0 supplies the start cross-section and entry 1 the end one, each as a mesh paired with
    /// a scale applied to its vertices.
    /// </summary>
    public PatternMesh pattern;

    /// <summary>
    /// Count of leading vertices taken from each pattern mesh to form the ring; both meshes need at
    /// least this many vertices and colors.
    /// </summary>
    public int takePoints;

    public BezierWire.Point[] points;

    /// <summary>
    /// Rings per segment, sampled at t = 0, 1/resolution, and so on up to but not including 1, so
    /// it must be at least 1.
    /// </summary>
    public int resolution = 4;

    public float tangentLen = 0.3f;

    private int tangetDir = -1;

    private List<BezierWire.PatternPoint> patternStart = new List<BezierWire.PatternPoint>();

    private List<BezierWire.PatternPoint> patternEnd = new List<BezierWire.PatternPoint>();

    private float angle = 0f;

    private Vector3 axis = Vector3.zero;

    public Mesh currentMesh { get; private set; }

    public MeshFilter filter;

    private void Awake()
    {
        if (filter == null)
        {
            filter = base.GetComponent<MeshFilter>();
        }
        Vector3[] vertices = pattern[0].Item1.vertices;
        Color32[] colors = pattern[0].Item1.colors32;
        for (int i = 0; i < takePoints; i++)
        {
            patternStart.Add(new BezierWire.PatternPoint
            {
                pos = Vector3.Scale(vertices[i], pattern[0].Item2),
                col = colors[i]
            });
        }
        vertices = pattern[1].Item1.vertices;
        colors = pattern[1].Item1.colors32;
        for (int j = 0; j < takePoints; j++)
        {
            patternEnd.Add(new BezierWire.PatternPoint
            {
                pos = Vector3.Scale(vertices[j], pattern[1].Item2),
                col = colors[j]
            });
        }
        UpdateMesh(deleteprev: true);
        filter.sharedMesh = currentMesh;
    }

    /// <summary>
    /// Unlike Awake, this rebuild neither destroys the previous mesh nor assigns the new one to the
    /// filter.
    /// </summary>
    public void GetMesh()
    {
        if (filter == null)
        {
            filter = base.GetComponent<MeshFilter>();
        }
        patternStart.Clear();
        patternEnd.Clear();
        Vector3[] vertices = pattern[0].Item1.vertices;
        Color32[] colors = pattern[0].Item1.colors32;
        for (int i = 0; i < takePoints; i++)
        {
            patternStart.Add(new BezierWire.PatternPoint
            {
                pos = Vector3.Scale(vertices[i], pattern[0].Item2),
                col = colors[i]
            });
        }
        vertices = pattern[1].Item1.vertices;
        colors = pattern[1].Item1.colors32;
        for (int j = 0; j < takePoints; j++)
        {
            patternEnd.Add(new BezierWire.PatternPoint
            {
                pos = Vector3.Scale(vertices[j], pattern[1].Item2),
                col = colors[j]
            });
        }
        UpdateMesh(deleteprev: false);
    }

    /// <summary>
    /// Cubic Bezier position with t clamped to [0,1]; at t = 0.5 the four weights are 1/8, 3/8, 3/8
    /// and 1/8.
    /// </summary>
    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return (((oneMinusT * oneMinusT) * oneMinusT) * p0) + ((((3f * oneMinusT) * oneMinusT) * t) * p1) + (((3f * oneMinusT) * t) * t * p2) + (((t * t) * t) * p3);
    }

    /// <summary>
    /// At t = 0 this is 3(p1 - p0), which points from the start toward the first control point.
    /// </summary>
    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float oneMinusT = 1f - t;
        return 3f * oneMinusT * oneMinusT * (p1 - p0) + 6f * oneMinusT * t * (p2 - p1) + 3f * t * t * (p3 - p2);
    }

    private static Vector3 Cross(Vector3 lhs, Vector3 rhs, Vector3 falloff)
    {
        Vector3 result = Vector3.Cross(lhs, rhs);
        if (result == Vector3.zero)
        {
            return falloff;
        }
        return result;
    }

    private void UpdateMesh(bool deleteprev)
    {
        if (deleteprev && currentMesh != null)
        {
            UnityEngine.Object.Destroy(currentMesh);
            currentMesh = null;
        }
        currentMesh = new Mesh();
        currentMesh.name = "wire";
        Vector3 start = default(Vector3);
        Vector3 startUp = default(Vector3);
        Vector3 end = default(Vector3);
        Vector3 startCtrl = default(Vector3);
        Vector3 endCtrl = default(Vector3);
        Vector3 endUp = default(Vector3);
        float step = 1f / resolution;
        // Each of the points.Length - 1 segments contributes resolution rings, plus one closing
        // ring: with 3 points, resolution 4 and an 8-vertex ring, that is (3 + 3*2) * 8 = 72
        // vertices.
        Vector3[] vertices = new Vector3[patternStart.Count * (points.Length + (resolution - 1) * (points.Length - 1))];
        Color32[] colors = new Color32[vertices.Length];
        // Two triangles per ring vertex for each band between neighbouring rings: 6 * 8 * 8 = 384
        // indices in that example, and none with fewer than two points.
        int[] triangles = new int[6 * (vertices.Length / patternStart.Count - 1) * patternStart.Count];
        Utils.Modify<Color32>(colors, delegate(Color32 x, int y)
        {
            // Colors come only from the start pattern and repeat on every ring.
            colors[y] = patternStart[y % patternStart.Count].col;
        });
        int offset = 0;
        for (int i = 0; i < points.Length - 1; i++)
        {
            start = filter.transform.InverseTransformPoint(points[i].trans.position);
            end = filter.transform.InverseTransformPoint(points[i + 1].trans.position);
            startUp = points[i].trans.up;
            endUp = points[i + 1].trans.up;
            // With tangetDir at -1, the start control point lies tangentLen along the start's up
            // vector and the end one lies tangentLen against the end's up vector, so the wire
            // leaves and arrives along those up vectors.
            startCtrl = start + startUp * tangentLen * tangetDir * -1f;
            endCtrl = end + endUp * tangentLen * tangetDir;
            float t = 0f;
            for (int j = 0; j < resolution; j++)
            {
                t = step * j;
                Vector3 tangent = GetFirstDerivative(start, startCtrl, endCtrl, end, t).normalized;
                // LookRotation turns the pattern's Y axis onto the tangent and its Z axis onto the
                // blended right vector crossed with the tangent.
                Quaternion q = Quaternion.LookRotation(Vector3.Cross(Vector3.Lerp(points[i].trans.right, points[i + 1].trans.right, t), tangent), tangent);
                for (int k = 0; k < patternStart.Count; k++)
                {
                    int index = k + offset;
                    // Each segment morphs from the start shape at t = 0 toward the end shape, then
                    // the next segment begins again from the start shape.
                    Vector3 shapePos = Vector3.Lerp(patternStart[k].pos, patternEnd[k].pos, t);
                    vertices[index] = q * shapePos;
                    vertices[index] += GetPoint(start, startCtrl, endCtrl, end, t);
                }
                offset += patternStart.Count;
            }
        }
        // The closing ring reuses the last segment's control points, which are still held in the
        // loop variables, at t = 1 with the pure end shape.
        Vector3 endTangent = GetFirstDerivative(start, startCtrl, endCtrl, end, 1f).normalized;
        for (int l = 0; l < patternStart.Count; l++)
        {
            int index = l + offset;
            vertices[index] = Quaternion.LookRotation(Vector3.Cross(points[points.Length - 1].trans.right, endTangent), endTangent) * patternEnd[l].pos;
            vertices[index] += filter.transform.InverseTransformPoint(points[points.Length - 1].trans.position);
        }
        int bands = vertices.Length / patternStart.Count - 1;
        int triIndex = 0;
        for (int m = 0; m < bands; m++)
        {
            for (int n = 0; n < patternStart.Count; n++)
            {
                int ringStart = m * patternStart.Count;
                triangles[triIndex] = ringStart + n;
                triangles[triIndex + 1] = ringStart + patternStart.Count + n;
                // The modulo closes the profile into a loop: with 8 vertices, n = 7 joins back to
                // 0.
                triangles[triIndex + 2] = ringStart + patternStart.Count + (n + 1) % patternStart.Count;
                triangles[triIndex + 3] = ringStart + n;
                triangles[triIndex + 4] = ringStart + patternStart.Count + (n + 1) % patternStart.Count;
                triangles[triIndex + 5] = ringStart + (n + 1) % patternStart.Count;
                triIndex += 6;
            }
        }
        // Vertices are assigned first because Unity rejects triangle indices past the current
        // vertex count.
        currentMesh.vertices = vertices;
        currentMesh.triangles = triangles;
        currentMesh.colors32 = colors;
        currentMesh.RecalculateNormals();
        currentMesh.RecalculateBounds();
    }

    private struct PatternPoint
    {
        public Vector3 pos;

        public Color32 col;
    }

    [Serializable]
    public struct Point
    {
        public Transform trans;
    }
}
