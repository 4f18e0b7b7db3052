/*
 * Collects static helpers, mostly extension methods, for viewport projection, 2D line and polygon
 * geometry, random selection, angle conversion, clamping and UI animation. Timed actions run as
 * coroutines, started either on the caller's MonoBehaviour or on Sing<GlobalLoader>.get.
 * ClipPolygon combines Modify, Intersection and IsInPointSide: it cuts a polygon against one
 * clipper edge per pass and copies between two caller-supplied buffers. GetCornerEdges likewise
 * writes into a dictionary and an array that the caller supplies. The sizes and counts passed in
 * are preconditions that the caller keeps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;
using System;
using System.Linq;

public static class Utils
{
    /// <summary>
    /// Projects the eight corners of the box into cam's viewport and returns the smallest
    /// viewport-space rectangle that encloses them.
    /// </summary>
    public static (Vector2 min, Vector2 max) ProjectBounds(this Bounds bnds, Camera cam)
    {
        Vector2[] vectors = new Vector2[8];

        // i is a flat index from 0 to 7 across all three loops, while x, y and z each pick -1 or
        // +1 through -1 + n*2 to reach one corner.
        for (int i = 0, x = 0; x < 2; x++)
        {
            for (int y = 0; y < 2; y++)
            {
                for (int z = 0; z < 2; z++)
                {
                    vectors[i] = cam.WorldToViewportPoint(
                        bnds.center + Vector3.Scale(bnds.extents,new Vector3(-1 + x * 2, -1 + y * 2, -1 + z * 2)));
                    i++;
                }
            }
        }

        return (new Vector2(vectors.Min(x => x.x), vectors.Min(x => x.y)),
            new Vector2(vectors.Max(x => x.x), vectors.Max(x => x.y)));
    }
    
    /// <summary>
    /// Runs act once after time seconds of scaled game time, on a coroutine hosted by
    /// Sing&lt;GlobalLoader&gt;.get rather than by the caller.
    /// </summary>
    public static void WaitAct(float time, Action act)
    {
        Sing<GlobalLoader>.get.StartCoroutine(WaitEnum(time, act));
    }

    private static IEnumerator WaitEnum(float waitTime, Action act)
    {
        yield return new WaitForSeconds(waitTime);
        act();
    }

    /// <summary>
    /// Returns running totals, so {1, 2, 3} gives {1, 3, 6}. The sequence is enumerated twice, by
    /// Count and by the enumerator, so both passes must yield the same items.
    /// </summary>
    public static float[] GetCumulative(IEnumerable<float> f)
    {
        var floats = new float[f.Count()];
        var mne = f.GetEnumerator();
        mne.MoveNext();
        floats[0] = mne.Current;
        var i = 1;
        while (mne.MoveNext())
        {
            floats[i] = floats[i-1] + mne.Current;
            i++;
        }

        return floats;
    }
    /// <summary>
    /// Draws count distinct slots from a copy of list, so the source is untouched; count must not
    /// exceed list.Count.
    /// </summary>
    public static List<T> randomList<T>(this List<T> list,int count)
    {
        List<T> picked = new List<T>();
        var cloned = new List<T>(list);
        int p;
        for (int i = 0; i < count; i++)
        {
            p = UnityEngine.Random.Range(0, cloned.Count);
            picked.Add(cloned[p]);
            cloned.RemoveAt(p);
        }

        return picked;
    }
    /// <summary>
    /// Returns the largest defined value of en's enum type, whatever en itself holds;
    /// Cast&lt;int&gt; needs the enum's underlying type to be int.
    /// </summary>
    public static int MaxValue(this Enum en)
    {
        return Enum.GetValues(en.GetType()).Cast<int>().Max();
    }
    /// <summary>
    /// Folds each eulerAngles component into a signed angle: 90 stays 90, 270 gives x=1 and m=90,
    /// so -(180-90) = -90, and 350 gives -10.
    /// </summary>
    public static Vector3 QuaternionToEuler(this Quaternion q)
    {
        Vector3 y = q.eulerAngles;
        for (int i = 0; i < 3; i++)
        {
            var x = (int) y[i] / 180;
            var m = y[i] % 180;
            y[i] = -(180 * x - m);
        }

        return y;
    }

    public static Vector3 lineIntersection(Vector3 planePoint, Vector3 planeNormal, Vector3 linePoint,
        Vector3 lineDirection)
    {
        // Only x and y take part in each dot product.
        float dirDot = (planeNormal.x * lineDirection.x) + (planeNormal.y * lineDirection.y);
        // A zero dirDot means the line runs parallel to the plane in x and y, so linePoint comes
        // back unchanged.
        if (dirDot == 0)
        {
            return linePoint;
        }
        else
        {
            float planeDot = (planeNormal.x * planePoint.x) + (planeNormal.y * planePoint.y);
            float lineDot = (planeNormal.x * linePoint.x) + (planeNormal.y * linePoint.y);
            // The division is done in floating point, so the crossing parameter keeps its fraction.
            double t = (double)(planeDot - lineDot) / dirDot;
            // The offset scales the whole direction by t, so z moves too even though it played no
            // part in finding t.
            var offX = lineDirection.x * t;
            var offY = lineDirection.y * t;
            var offZ = lineDirection.z * t;
            Vector3 offset = new Vector3((float)offX, (float)offY, (float)offZ);
            var x = linePoint.x + offset.x;
            var y = linePoint.y + offset.y;
            var z = linePoint.z + offset.z;
            return new Vector3(x, y, z);
        }
    }

    /// <summary>
    /// Returns the direct children of t that pass condition, in sibling order; grandchildren are
    /// not visited.
    /// </summary>
    public static List<Transform> HasChilds(this Transform t, Predicate<Transform> condition)
    {
        List<Transform> list = new List<Transform>();

        for (int i = 0; i < t.childCount; i++)
        {
            if(condition(t.GetChild(i)))
                list.Add(t.GetChild(i));
        }

        return list;
    }
    /// <summary>
    /// Sums the components, so (0, -2, 0) yields -2.
    /// </summary>
    public static float Sign(this Vector3 c)
    {
        return c.x + c.y + c.z;
    }
    /// <summary>
    /// Runs act after the current frame has finished rendering and returns the coroutine so the
    /// caller can stop it.
    /// </summary>
    public static Coroutine FrameEnd(Action act)
    {return Sing<GlobalLoader>.get.StartCoroutine(endenum(act));}
    private static IEnumerator endenum(Action act)
    {yield return new WaitForEndOfFrame();act();}

    public static Vector3 Abs(this Vector3 c)
    {
        return new Vector3(Mathf.Abs(c.x), Mathf.Abs(c.y), Mathf.Abs(c.z));
    }
    /// <summary>
    /// Multiplies axis by c's largest-magnitude component with its sign, so (1, -3, 2) with axis
    /// (0, 0, 1) gives (0, 0, -3).
    /// </summary>
    public static Vector3 ChangeAxis(this Vector3 c, Vector3 axis)
    {
        float zin = c.maxValue();
        return new Vector3(zin * axis.x, zin * axis.y, zin * axis.z);
    }
    /// <summary>
    /// Starts from 0 and replaces it only on a strictly larger magnitude, so ties go to the earlier
    /// axis and a zero vector returns 0.
    /// </summary>
    public static float maxValue(this Vector3 c)
    {
        float max = 0;
        for (int i = 0; i < 3; i++)
        {
            if (Mathf.Abs(c[i]) > Mathf.Abs(max))
                max = c[i];
        }
        return max;
    }
    /// <summary>
    /// Math.Round without a MidpointRounding argument rounds halves to even, and each value passes
    /// through double and back to float.
    /// </summary>
    public static Vector3 RoundVector(this Vector3 c,int dec)
    {
        return new Vector3((float)Math.Round(c.x, dec), (float) Math.Round(c.y, dec), (float) Math.Round(c.z, dec));
    }

    /// <summary>
    /// Finds the edges used by only one triangle, writes them into edges as vertex-position pairs
    /// and returns how many it wrote. For triangles 0,1,2 and 2,1,3 the shared edge 1-2 drops out
    /// and four edges remain. edges must have room for every result, and vertcounter is scratch
    /// space that is cleared on entry.
    /// </summary>
    public static int GetCornerEdges(int[] tris, Vector3[] verts, Edge[] edges,Dictionary<Vector2Int,bool> vertcounter)
    {
        vertcounter.Clear();
        int e = -1;
        for (int i = 0; i < tris.Length/3; i++)
        {
            for (int x = 0; x < 3; x++)
            {
                // Each triangle yields the edges (c,a), (a,b) and (b,c): a is the vertex before b,
                // wrapping within the triple.
                int a = tris[((x+2)%3)+i*3];
                int b = tris[x+i*3];
                // The sum and product of two non-negative indices fix the unordered pair, so 1-2
                // and 2-1 share key (2, 3); a second sighting sets the flag to true.
                var vect = new Vector2Int(a * b, a + b);
                if (vertcounter.ContainsKey(vect))
                    vertcounter[vect] = true;
                else
                    vertcounter.Add(vect,false);
            }
        }

        for (int i = 0; i < tris.Length/3; i++)
        {
            for (int x = 0; x < 3; x++)
            {
                int a = tris[((x+2)%3)+i*3];
                int b = tris[x+i*3];
                var vect = new Vector2Int(a * b, a + b);
                // Only keys still false, seen once in the first pass, become edges.
                if (!vertcounter[vect])
                {
                    e++;
                    edges[e] = new Edge(verts[a],verts[b]);
                }
            }
            
        }

        // e holds the last written index, so adding 1 turns it into a count; -1 becomes 0 when
        // nothing was written.
        return e += 1;
    }
    /// <summary>
    /// Tells whether my and target lie on the same side of the line through f1 and f2 by comparing
    /// the signs of k*x - y + c.
    /// </summary>
    public static bool IsInPointSide(Vector2 f1,Vector2 f2,Vector2 my,Vector2 target)
    {
        // For a vertical line this float division yields infinity or NaN rather than throwing, and
        // the next check then decides with x comparisons alone.
        float k = (f2.y-f1.y)/(f2.x-f1.x); 
        if (f2.x-f1.x == 0)
            return  Mathf.Sign(f1.x-my.x) == Mathf.Sign(f1.x-target.x);
        float c = f2.y-k*f2.x;


        // Mathf.Sign returns 1 for zero, so a point exactly on the line counts with the positive
        // side.
        return Mathf.Sign(k * target.x - target.y + c) == Mathf.Sign(k * my.x - my.y + c);
    }
    /// <summary>
    /// Intersects the infinite lines through f1,f2 and s1,s2 in slope-intercept form, treating a
    /// line as vertical when its x span is within 0.001.
    /// </summary>
    public static Vector2 Intersection(Vector2 f1,Vector2 f2,Vector2 s1,Vector2 s2)
    {
        // For a vertical first line the answer is the second line's y at x = f1.x.
        if (Mathf.Abs(f2.x - f1.x) <= 0.001f)
        {
            
            var k1 = (s2.y-s1.y)/(s2.x-s1.x);
            var c1 = s2.y-k1*s2.x;
            var y1 = k1 * f1.x + c1;
            return new Vector2(f1.x,y1);
        }
        else if (Mathf.Abs(s2.x - s1.x) <= 0.001f)
        {
            var k = (f2.y-f1.y)/(f2.x-f1.x);
            var c = f2.y-k*f2.x;
            var y1 = k * s2.x + c;
            return new Vector2(s2.x, y1);
        }
        float k1f, k2f, c1f, c2f, differenceK, x, y;    
        k1f = (f2.y-f1.y)/(f2.x-f1.x);
        k2f = (s2.y-s1.y)/(s2.x-s1.x);
        c1f = f2.y-k1f*f2.x;
        c2f = s2.y-k2f*s2.x;
        differenceK = k1f - k2f;
        // Equating k1f*x + c1f with k2f*x + c2f gives x; the lines y=x and y=2-x meet at
        // x=(2-0)/2=1, y=1.
        x = (c2f - c1f) / differenceK;
        y = k1f * x + c1f;                           
        return new Vector2(x, y);
    }
    /// <summary>
    /// Reports whether two segments cross and puts the crossing in point. Segments (0,0)-(2,2) and
    /// (0,2)-(2,0) give k1f=1, k2f=-1, x=1, y=1, which lies inside both ranges, so the result is
    /// true.
    /// </summary>
    public static bool IntersectsLine(Vector2 f1,Vector2 f2, Vector2 s1, Vector2 s2, out Vector2 point)
    {
        point = Vector2.zero;
        float k1f, k2f, c1f, c2f, differenceK, x, y;    
        k1f = (f2.y-f1.y)/(f2.x-f1.x);
        k2f = (s2.y-s1.y)/(s2.x-s1.x);
        c1f = f2.y-k1f*f2.x;
        c2f = s2.y-k2f*s2.x;
        differenceK = k1f - k2f;
        // Equal slopes leave no single crossing, so point stays zero and the result is false.
        if(differenceK == 0)
            return false;    
        x = (c2f - c1f)/differenceK;
        y = k1f * x + c1f;  
        // An exactly vertical segment replaces the slope-based result with the other line's y at
        // the shared x.
        if (f2.x == f1.x)
        {
            x = f1.x;
            y = k2f * x + c2f;
        }
        else if (s2.x == s1.x)
        {
            x = s1.x;
            y = k1f * x + c1f;
        }
        point = new Vector2(x,y);
        // The crossing must fall within both segments' x and y ranges, in either endpoint order,
        // with the endpoints included.
        return (((x <= f2.x && x >= f1.x) || (x <= f1.x && x >= f2.x)) &&
                ((x <= s2.x && x >= s1.x) || (x <= s1.x && x >= s2.x))) &&
               (((y <= f2.y && y >= f1.y) || (y <= f1.y && y >= f2.y)) &&
                ((y <= s2.y && y >= s1.y) || (y <= s1.y && y >= s2.y)));
    }

    /// <summary>
    /// Clips subject against clipper one clipper edge at a time and returns the vertex count of the
    /// result left in output. The average of the clipper's vertices serves as the inside reference,
    /// which suits convex clippers. Both buffers need room for the largest intermediate polygon,
    /// and input must be at least as long as output because all of output is copied each pass.
    /// </summary>
    public static int ClipPolygon(Vector2[] clipper,Vector2[] subject,Vector2[] input,Vector2[] output)
    {
        int verticsa = -1;
        int verticsb = -1;
        Vector2 medpoint = default;
        // Modify hands each vertex to the lambda, which adds it into the captured medpoint.
        clipper.Modify(x => medpoint+=x);
        medpoint /= clipper.Length;
        Array.Copy(subject,0,output,0,subject.Length);
        // verticsb holds the last valid index in output, so the count is verticsb + 1.
        verticsb = subject.Length - 1;
        for (int i = 0; i < clipper.Length; i++)
        {
            Array.Copy(output,0,input,0,output.Length);
            verticsa = verticsb;
            verticsb = -1;
            // Edge i runs from the previous clipper vertex to vertex i, wrapping at the start.
            var g1 = clipper[(i+clipper.Length-1) % clipper.Length];
            var g2 = clipper[i ];
            for (int p = 0; p < verticsa + 1; p++)
            {
                var a = input[p];
                // b is the vertex before a in the current polygon, wrapping from 0 to the last
                // valid index verticsa.
                var b = input[(p + verticsa) % ( verticsa + 1 )];
                var inter = Intersection(b, a, g1, g2);
                // Inside to inside keeps a, outside to inside adds the crossing and then a, inside
                // to outside adds only the crossing, and outside to outside adds nothing.
                if (IsInPointSide(g1, g2, a, medpoint))
                {
                    if (!IsInPointSide(g1, g2, b, medpoint))
                    {
                        verticsb++;
                        output[verticsb] = inter;
                    }
                    verticsb++;
                    output[verticsb] = a;
                }
                else if (IsInPointSide(g1,g2,b,medpoint))
                {
                    verticsb++;
                    output[verticsb] = inter;
                }
            }
        }
        return verticsb+1;
    }

    /// <summary>
    /// Treats quad[0] as the minimum and quad[2] as the maximum corner of an axis-aligned box, with
    /// the bounds inclusive; GetWorldCorners order, starting bottom-left with top-right third, fits
    /// this.
    /// </summary>
    public static bool PointInQuad(Vector2 point, Vector2[] quad)
    {
        return (point.x>=quad[0].x && point.x<=quad[2].x && (point.y>=quad[0].y && point.y<=quad[2].y));
    }

    
    /// <summary>
    /// Gives the position of value between a and b without clamping: a=2, b=4, value=5 gives 1.5.
    /// </summary>
    public static float InverseLerpUnclamped(float a, float b, float value) => (value - a) / (b - a);
    
    public static float UpClamp(this float f, float max)
    {
        if (f > max)
            return max;
        else
            return f;
    }
    /// <summary>
    /// Caps f at zero from above: positive values become 0 and non-positive values pass through.
    /// </summary>
    public static float PositiveClamp(this float f)
    {
        if (f > 0)
            return 0;
        else
            return f;
    }
    public static float ZeroClamp(this float f)
    {
        if (f < 0)
            return 0;
        else
            return f;
    }


    public static int IndexOf<T>(this T[] obj, Predicate<T> func)
    {
        for (int i = 0; i < obj.Length; i++)
        {
            if (func(obj[i]))
                return i;
        }

        return -1;
    }
    public static Vector3[] GetCorners(this RectTransform rect)
    {
        var r = new Vector3[4];
        rect.GetWorldCorners(r);return r;
    }

    /// <summary>
    /// Delays act by frame frames on a coroutine hosted by beh; with frame 0, act runs at once
    /// inside StartCoroutine.
    /// </summary>
    public static void LateStart(int frame, MonoBehaviour beh, Action act)
    {
        beh.StartCoroutine(enumer(frame,act));
    }

    /// <summary>
    /// Formats minutes as two-digit hours and minutes: 125 gives 02:05, and 6000 gives 100:00.
    /// </summary>
    public static string FormattedTime(int minutes)
    {
        return $"{minutes/60/10}{minutes/60%10}:{(minutes%60)/10}{(minutes%60)%10}";
    }

    /// <summary>
    /// Returns the pivot position that puts the bottom of the bounds at position: up by half the
    /// height, then shifted by the pivot's offset from the bounds centre.
    /// </summary>
    public static Vector3 LandedSpawn(Vector3 position, Collider collid)
    {
        var bounds = collid.bounds;
        var stat = position + Vector3.up*bounds.extents.y;
        stat += collid.transform.position - bounds.center;
        return stat;
    }
    public static Vector3 LandedSpawn(Vector3 position, Transform trans,Bounds bnds)
    {
        var stat = position + Vector3.up*bnds.extents.y;
        stat += trans.position - bnds.center;
        return stat;
    }


    public static void LateStart(int frame, Action act)
    {
        Sing<GlobalLoader>.get.StartCoroutine(enumer(frame, act));
    }
    private static IEnumerator enumer(int frame, Action act)
    {
        for (int i = 0; i < frame;i++) 
            yield return null;
        act();
    }

    /// <summary>
    /// True when the boxes overlap or touch, checking corner containment both ways as well as
    /// Intersects.
    /// </summary>
    public static bool Contains(this Bounds bnds, Bounds sec)
    {
        return (bnds.Contains(sec.min) || bnds.Contains(sec.max)) ||
               (sec.Contains(bnds.min) || sec.Contains(bnds.max)) ||
               bnds.Intersects(sec);
    }
    /// <summary>
    /// Triangle wave with iters cycles over t: k is the parity of the current segment, rising when
    /// even and falling when odd. With iters=2, t=0.25 gives 0.5, and t=0.6 gives k=1 and
    /// 1-0.2=0.8.
    /// </summary>
    public static float LoopValue(float t,int iters)
    {
        var k = (int)(t / (1f / iters)) % 2;
        // For k=0, Mathf.Sign(-1) makes this 0 + frac; for k=1, Mathf.Sign(0) is 1, giving 1 -
        // frac.
        return k -Mathf.Sign(k-1)*((t * iters) % 1f);
    }
    
    public static float AddVals<T>(this T[] arr,Func<T,float> func)
    {
        var k = 0f;
        for (int i = 0; i < arr.Length; i++)
        {
            k += func(arr[i]);
        }
        return k;
    }
    public static int AddVals<T>(this T[] arr, Func<T,int> func)
    {
        var k = 0;
        for (int i = 0; i < arr.Length; i++)
        {
            k += func(arr[i]);
        }
        return k;
    }

    /// <summary>
    /// Draws each slot independently, so the same element can appear more than once.
    /// </summary>
    public static T[] SelectDupliRandom<T>(this T[] arr, int count)
    {
        T[] v = new T[count];
        for (int i = 0; i < count; i++)
        {
            v[i] = arr[UnityEngine.Random.Range(0,arr.Length)];
        }

        return v;
    }
    /// <summary>
    /// Draws from a shrinking list of indices so no index repeats; count must not exceed
    /// arr.Length.
    /// </summary>
    public static List<T> SelectRandom<T>(this T[] arr, int count)
    {
        List<int> ints = new List<int>();
        List<T> v = new List<T>();
        for (int i = 0; i < arr.Length; i++)
        {
            ints.Add(i);
        }
        for (int i = 0; i < count; i++)
        {
            var o = UnityEngine.Random.Range(0,ints.Count);
            v.Add(arr[ints[o]]);
            ints.RemoveAt(o);
        }


        return v;
    }
    public static void Edit(this Transform t, Action<Transform,int> act)
    {
        for (int i =0; i < t.childCount; i++)
            act(t.GetChild(i),i);
    }

    /// <summary>
    /// Maps each angle from 0..360 to -180..180, so 270 becomes -90 while 180 stays 180.
    /// </summary>
    public static Vector3 eulerRotation(this Quaternion q)
    {
        Vector3 rotation = q.eulerAngles;
        if (rotation.x > 180)
        {
            rotation.x -= 360;
        }

        if (rotation.y > 180)
        {
            rotation.y -= 360;
        }

        if (rotation.z > 180)
        {
            rotation.z -= 360;
        }

        return rotation;
    }

    public static Vector3 ProjectBy(this Vector3 target,Vector3 axis)
    {
        return new Vector3(target.x*axis.x,target.y*axis.y,target.z*axis.z);
    }
    public static Vector3 ProjectBy(this Vector3 target,float x,float y,float z)
    {
        return new Vector3(target.x*x,target.y*y,target.z*z);
    }

    public static Vector3 Bezier(Vector3 point0, Vector3 point1, Vector3 point2, float t)
    {
        return ((1f - t) * (1f - t) * point0 + 2f * t * (1f - t) * point1 + t * t * point2);   
    }

    /// <summary>
    /// Rounds away from zero: -1.2 gives -2 and 1.2 gives 2.
    /// </summary>
    public static int AdCeil(float val)
    {
        return (int)(Mathf.Sign(val) * Mathf.Ceil(Math.Abs(val)));
    }
    /// <summary>
    /// Rounds toward zero: -1.7 gives -1.
    /// </summary>
    public static int AdFloor(float val)
    {
        return (int)(Mathf.Sign(val) * Mathf.Floor(Math.Abs(val)));
    }
    
    /// <summary>
    /// Even-odd test: each edge crossed by a ray from point toward negative x flips c, and the
    /// half-open y test counts a vertex on the ray once.
    /// </summary>
    public static bool IsIn(Vector2 point, Vector2[] p)
    {
        var c = false;
        var len = p.Length;
        var j = len - 1; 
        for (var i = 0; i < len; i++)
        { 
            if ((((p[i].y<point.y) && (p[j].y>=point.y)) ||
                 ((p[j].y<point.y) && (p[i].y>=point.y))) &&
                (p[i].x+(point.y-p[i].y)/(p[j].y-p[i].y)*(p[j].x-p[i].x)<point.x)) c=!c; j=i; }  
        return c;
    }
    /// <summary>
    /// Returns a copy with the smaller component in x; vec is a value copy, so the caller's vector
    /// is untouched.
    /// </summary>
    public static Vector2Int Sort(this Vector2Int vec)
    {
        if (vec.x > vec.y)
        {
            var y = vec.x;
            vec.x = vec.y;
            vec.y = y;
        }

        return vec;
    }

    /// <summary>
    /// True when the point is inside the viewport rectangle, edges included, and in front of the
    /// camera, that is with positive z.
    /// </summary>
    public static bool IsVisible(Vector3 point,Camera cam)
    {
        var v = cam.WorldToViewportPoint(point);
        return (v.x >= 0 && v.y >= 0 && v.x<=1 && v.y<=1 && v.z>0);
    }

    /// <summary>
    /// Lerps the color over unscaled time, so it still advances while Time.timeScale is 0, then
    /// sets targetColor exactly and calls EndCoroutine on cor if one was given.
    /// </summary>
    public static IEnumerator Fade(Graphic imag, Color targetColor, float time, SingleCoroutine cor = null)
    {
        var tme = 0f;
        var startcolor = imag.color;

        while (tme<time)
        {
            float delta = tme / time;
            imag.color = Color.Lerp(startcolor, targetColor, delta);
            tme += Time.unscaledDeltaTime;
            yield return null;
        }

        imag.color = targetColor; 
        if (cor!=null)cor.EndCoroutine();
    }
    /// <summary>
    /// Moves image from its current scale to nativesize times coeff over scaled time, adding one
    /// linear step per frame and snapping to the target at the end; image itself hosts the
    /// coroutine.
    /// </summary>
    public static Coroutine Resize(this Graphic image, Vector2 nativesize, float coeff, float time)
    {return image.StartCoroutine(resizeEnum());
        IEnumerator resizeEnum()
        {
            float elapsed = 0;
            Vector2 startScale = image.rectTransform.localScale;
            Vector2 scale = startScale;
            Vector2 targetScale = new Vector2(nativesize.x*coeff,nativesize.y*coeff);
            while (time>elapsed) {elapsed+=Time.deltaTime;
                scale.x+=Time.deltaTime/time*(targetScale.x-startScale.x);
                scale.y+=Time.deltaTime/time*(targetScale.y-startScale.y);
                image.rectTransform.localScale = scale;yield return null;}
            image.rectTransform.localScale = targetScale;}
    }

    public static void Modify<T>(this T[] t,Action<T> act)
    {for (int i = 0; i < t.Length; i++) {act(t[i]);}}
    public static void Modify<T>(this T[] t,Action<T,int> act)
    {for (int i = 0; i < t.Length; i++) {act(t[i],i);}}
    /// <summary>
    /// Reads the count once before the loop, while the other list overload rereads Count on each
    /// step.
    /// </summary>
    public static void Modify<T>(this List<T> t,Action<T> act)
    {var b = t.Count;for (int i = 0; i < b; i++) {act(t[i]);}}
    public static void Modify<T>(this List<T> t,Action<T,int> act)
    {for (int i = 0; i < t.Count; i++) {act(t[i],i);}}
    public static void DisableChilds(this Transform t)
    {var b = t.childCount;for (int i = 0; i < b; i++) {t.GetChild(i).gameObject.SetActive(false);}}
    public static void EnableChilds(this Transform t)
    {var b = t.childCount;for (int i = 0; i < b; i++) {t.GetChild(i).gameObject.SetActive(true);}}
    
    
    /// <summary>
    /// Range with int arguments excludes the maximum, so every index is valid, but an empty
    /// collection throws.
    /// </summary>
    public static T random<T>(this T[] f) {return f[UnityEngine.Random.Range(0,f.Length)];}
    public static T random<T>(this List<T> f) {return f[UnityEngine.Random.Range(0,f.Count)];}
    /// <summary>
    /// Puts first ahead of rest and picks one of them uniformly.
    /// </summary>
    public static T random<T>(T first, params T[] rest) => random(rest.Prepend(first).ToArray());
    public static int tint(this Enum f) => Convert.ToInt32(f);
}
