using System;
using System.Collections.Generic;
using UnityEngine;
using static WireConnected;

/// <summary>
/// Sweeps a cross-section pattern along cubic Bezier segments joining consecutive points, building
/// one ring of takePoints vertices per sample.
/// </summary>
public class BezierWire : MonoBehaviour
{
    public PatternMesh pattern;

    public int takePoints;

    public BezierWire.Point[] points;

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
        // pattern[0] gives the ring shape at the start of each segment and pattern[1] at the end;
        // both meshes need at least takePoints vertices and colors.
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
        // Awake destroys any previous mesh before building; GetMesh rebuilds without destroying,
        // so the old mesh stays alive.
        UpdateMesh(deleteprev: true);
        filter.sharedMesh = currentMesh;
    }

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

    public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        // t is clamped so samples past either end still lie on the segment.
        t = Mathf.Clamp01(t);
        float num = 1f - t;
        return (((num * num) * num) * p0) + ((((3f * num) * num) * t) * p1) + (((3f * num) * t) * t * p2) + (((t * t) * t) * p3);
    }

    public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
    {
        t = Mathf.Clamp01(t);
        float num = 1f - t;
        return 3f * num * num * (p1 - p0) + 6f * num * t * (p2 - p1) + 3f * t * t * (p3 - p2);
    }

    /// <summary>
    /// Falls back to the given vector when the inputs are parallel, since Vector3.Cross then
    /// returns zero.
    /// </summary>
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
        Vector3 vector = default(Vector3);
        Vector3 vector2 = default(Vector3);
        Vector3 vector3 = default(Vector3);
        Vector3 vector4 = default(Vector3);
        Vector3 vector5 = default(Vector3);
        Vector3 vector6 = default(Vector3);
        // Step between samples; resolution 4 samples each segment at t = 0, 0.25, 0.5, 0.75.
        float num = 1f / (float)resolution;
        // Each of the n-1 segments adds resolution rings, plus one final ring at the last point:
        // with 3 points and resolution 4 that is 4*2+1 = 9 rings, i.e. 9*takePoints vertices.
        Vector3[] array = new Vector3[patternStart.Count * (points.Length + (resolution - 1) * (points.Length - 1))];
        Color32[] colors = new Color32[array.Length];
        // Two triangles per vertex between each pair of adjacent rings, so rings-1 bands of
        // 6*takePoints indices.
        int[] triangles = new int[6 * (array.Length / patternStart.Count - 1) * patternStart.Count];
        Utils.Modify<Color32>(colors, delegate(Color32 x, int y)
        {
            // Colors repeat per ring, always taken from the start pattern.
            colors[y] = patternStart[y % patternStart.Count].col;
        });
        int num2 = 0;
        for (int i = 0; i < points.Length - 1; i++)
        {
            vector = filter.transform.InverseTransformPoint(points[i].trans.position);
            vector3 = filter.transform.InverseTransformPoint(points[i + 1].trans.position);
            vector2 = points[i].trans.up;
            vector6 = points[i + 1].trans.up;
            // Control points extend along each transform's up axis, on opposite sides, so the
            // curve leaves and enters along those axes.
            vector4 = vector + vector2 * tangentLen * tangetDir * -1f;
            vector5 = vector3 + vector6 * tangentLen * tangetDir;
            float num3 = 0f;
            for (int j = 0; j < resolution; j++)
            {
                num3 = num * (float)j;
                Vector3 normalized = GetFirstDerivative(vector, vector4, vector5, vector3, num3).normalized;
                // Ring orientation: forward is the curve tangent, and the roll is blended between
                // the two points' right vectors.
                Quaternion q = Quaternion.LookRotation(Vector3.Cross(Vector3.Lerp(points[i].trans.right, points[i + 1].trans.right, num3), normalized), normalized);
                for (int k = 0; k < patternStart.Count; k++)
                {
                    int num4 = k + num2;
                    // The ring shape morphs from the start pattern to the end pattern across each
                    // segment.
                    Vector3 vector7 = Vector3.Lerp(patternStart[k].pos, patternEnd[k].pos, num3);
                    array[num4] = q * vector7;
                    array[num4] += GetPoint(vector, vector4, vector5, vector3, num3);
                }
                num2 += patternStart.Count;
            }
        }
        // The last ring is placed at t = 1 of the last segment, with the end pattern and the last
        // point's own right vector.
        Vector3 normalized2 = GetFirstDerivative(vector, vector4, vector5, vector3, 1f).normalized;
        for (int l = 0; l < patternStart.Count; l++)
        {
            int num5 = l + num2;
            array[num5] = Quaternion.LookRotation(Vector3.Cross(points[points.Length - 1].trans.right, normalized2), normalized2) * patternEnd[l].pos;
            array[num5] += filter.transform.InverseTransformPoint(points[points.Length - 1].trans.position);
        }
        int num6 = array.Length / patternStart.Count - 1;
        int num7 = 0;
        for (int m = 0; m < num6; m++)
        {
            for (int n = 0; n < patternStart.Count; n++)
            {
                int num8 = m * patternStart.Count;
                triangles[num7] = num8 + n;
                triangles[num7 + 1] = num8 + patternStart.Count + n;
                // The modulo wraps the last vertex of a ring back to its first, closing the tube.
                triangles[num7 + 2] = num8 + patternStart.Count + (n + 1) % patternStart.Count;
                triangles[num7 + 3] = num8 + n;
                triangles[num7 + 4] = num8 + patternStart.Count + (n + 1) % patternStart.Count;
                triangles[num7 + 5] = num8 + (n + 1) % patternStart.Count;
                num7 += 6;
            }
        }
        currentMesh.vertices = array;
        currentMesh.triangles = triangles;
        currentMesh.colors32 = colors;
        // Normals are recalculated after triangles are set, because they come from the triangles.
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
