/*
 * Finds paths over a mesh made of quads by laying a square grid of points across it and running A*
 * on that grid. It can also chain searches across several PathFinder objects through PathLinker
 * routes. Awake reads the mesh triangles in consecutive pairs as quads, links quads that share an
 * outline edge, and keeps each grid point that lies inside a quad together with its direct
 * neighbours; Start then maps linker chains for each target finder. GoTo starts one coroutine per
 * request, requests wait while three searches are counted as running, and results arrive through
 * the callback, one call per leg. Obstacle boxes lock the grid points they cover: static ones at
 * once, moving ones at the next FixedUpdate after a change.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

using UnityEngine.Rendering;

public class PathFinder : MonoBehaviour
{
    /// <summary>
    /// One Patch per consecutive pair of triangles; a patch's id equals its index in this list,
    /// which the neighbour lists and quadtopoints rely on.
    /// </summary>
    private List<Patch> quads = new List<Patch>();
    /// <summary>
    /// Maps a quad id to the grid point indices that InitPoints placed inside that quad.
    /// </summary>
    private Dictionary<int, List<int>> quadtopoints = new Dictionary<int, List<int>>();
    /// <summary>
    /// InitPoints replaces both values: X becomes 20 and Y follows from the bounds.
    /// </summary>
    int gridsizeX = 64, gridsizeY = 64;
    Mesh msh;

    /// <summary>
    /// Precondition: the index buffer lists each quad as two consecutive triangles, so the triangle
    /// count is taken to be even.
    /// </summary>
    void GetPatches()
    {
        msh = GetComponent<MeshFilter>().mesh;
        var triangles = msh.triangles;
        var l = (triangles.Length / 3);

        verts = msh.vertices;
        // Holds the distinct vertex indices of the current pair; two triangles sharing a diagonal
        // give four.
        var tri = new HashSet<int>();
        var edges = new HashSet<Vector2Int>();

        // Keyed by edge end positions rather than vertex indices, so quads that repeat a vertex at
        // the same position still meet; the default struct equality compares both positions
        // exactly.
        var neighbours = new Dictionary<Vec, List<int>>();
        for (int i = 0; i < l; i += 2)
        {
            tri.Add(triangles[i * 3]); tri.Add(triangles[i * 3 + 1]); tri.Add(triangles[i * 3 + 2]);
            tri.Add(triangles[(i + 1) * 3]); tri.Add(triangles[(i + 1) * 3 + 1]); tri.Add(triangles[(i + 1) * 3 + 2]);
            var eds = new Vector2Int[] { Utils.Sort(new Vector2Int(triangles[i * 3], triangles[i * 3 + 1])), Utils.Sort(new Vector2Int(triangles[i * 3 + 1], triangles[i * 3 + 2])), Utils.Sort(new Vector2Int(triangles[i * 3], triangles[i * 3 + 2])),
                Utils.Sort(new Vector2Int(triangles[(i + 1) * 3], triangles[(i + 1) * 3 + 1])), Utils.Sort(new Vector2Int(triangles[(i + 1) * 3 + 1], triangles[(i + 1) * 3 + 2])), Utils.Sort(new Vector2Int(triangles[(i + 1) * 3], triangles[(i + 1) * 3 + 2])) };
            // Toggling each of the six edges keeps only the edges seen once. The diagonal shared
            // by both triangles appears twice and drops out, leaving the four outline edges.
            eds.Modify(x => { if (edges.Contains(x)) edges.Remove(x); else edges.Add(x); });
            // The id is read before the Add below, so it equals the new patch's index.
            int id = quads.Count;
            var okedg = edges.ToArray();
            okedg.Modify(x =>
            {
                var vec = new Vec(verts[x.x], verts[x.y]);
                if (neighbours.ContainsKey(vec)) neighbours[vec].Add(id);
                else { var list = new List<int>(); list.Add(id); neighbours.Add(vec, list); }
            });

            // tri and edges are reused for the next pair, hence cleared after each one.
            quads.Add(new Patch(id, verts, tri.ToArray(), okedg, i, i + 1));
            tri.Clear();
            edges.Clear();
        }
        // Any edge key listed by two or more quads makes those quads neighbours of each other.
        // Three quads on one edge each gain the other two, and two quads sharing two edges list
        // each other twice.
        foreach (var dat in neighbours.Values)
        {
            if (dat.Count <= 1) continue;
            for (int i = 0; i < dat.Count; i++)
            {
                // quads[...] returns a copy of the struct, but neighbours is a shared List
                // reference, so AddRange still reaches the stored patch.
                quads[dat[i]].neighbours.AddRange(dat.Where(x => x != dat[i]));
            }
        }
    }
    /// <summary>
    /// The InitPoints grid, indexed column-major as x * gridsizeY + y; cells outside the mesh hold
    /// default points, which report Null.
    /// </summary>
    Point[] points;
    Vector3[] verts;
    /// <summary>
    /// Half the mesh bounds in x and z; grid lookups treat the grid as spanning from minus to plus
    /// these values around the local origin.
    /// </summary>
    Vector2 areaextents;
    /// <summary>
    /// Drawn by OnDrawGizmos; GetPath clears it on each request.
    /// </summary>
    private List<Vector3> pathi = new List<Vector3>();
    private List<PathLinker> linkers = new List<PathLinker>();
    /// <summary>
    /// GetPath waits while corutcount is at this limit.
    /// </summary>
    private const int maxcoruts = 3;
    private int corutcount = 0;
    private int sessions = 0;
    /// <summary>
    /// Session id to whether the session has been counted in corutcount; cancel uses it so it only
    /// decrements for a session that incremented.
    /// </summary>
    Dictionary<int, bool> sessionStarted = new Dictionary<int, bool>();

    float timer = 0; int counter = 0;
    /// <summary>
    /// Moving obstacles and their extents, applied by UpdateObstacles.
    /// </summary>
    Dictionary<PathObstacle, Vector3> ignoreboxes = new Dictionary<PathObstacle, Vector3>();
    /// <summary>
    /// Static obstacles and their extents; their coverage is kept in staticpointdata.
    /// </summary>
    Dictionary<StaticObstacle, Vector3> staticboxes = new Dictionary<StaticObstacle, Vector3>();
    /// <summary>
    /// staticpointdata marks the cells under static obstacles and is the baseline ClearObstacles
    /// restores. UpdateObstacles reruns only when changeid differs from lastchange.
    /// </summary>
    bool[] staticpointdata; int changeid = 0, lastchange = -1;
    public ComputeShader computeshader;
    public ComputeShader pointfinder;
    /// <summary>
    /// While true, UpdateObstacles returns at once.
    /// </summary>
    bool requested = false;


    /// <summary>
    /// Builds a grid with gridsizeX columns over the local mesh bounds, using square cells. Example:
    /// bounds 10 by 5 gives cellsize 0.5, gridsizeY 10 and 200 points. Grid cells outside every
    /// quad keep the default Point, whose Null is true.
    /// </summary>
    void InitPoints()
    {
        var mesh = msh.bounds; //bounds
        gridsizeX = 20;

        // Cells are square: the width is split into gridsizeX columns and the depth is rounded up
        // to whole cells, so the last row may reach past the bounds.
        var cellsize = mesh.size.x / gridsizeX;
        gridsizeY = Mathf.CeilToInt(mesh.size.z / cellsize);
        var canvcentre = mesh.center;
        var centre = new Vector2(canvcentre.x, canvcentre.z);
        areaextents = new Vector2(mesh.extents.x, mesh.extents.z);
        var xvec = new Vector2(1, 0);
        var yvec = new Vector2(0, 1);
        // beg is the cell at minimum x and maximum z; x steps along +x and y steps toward -z.
        var beg = centre - (areaextents.x * xvec) + (areaextents.y * yvec);
        Vector2 pos = new Vector2();

        points = new Point[gridsizeX * gridsizeY];

        for (int x = 0; x < gridsizeX; x++)
        {
            for (int y = 0; y < gridsizeY; y++)
            {
                pos = beg + (cellsize * x * xvec) - (cellsize * y * yvec);
                // A position inside several quads goes to the first one found, because of the
                // break below.
                for (int i = 0; i < quads.Count; i++)
                {
                    //copies allocated
                    if (Utils.IsIn(pos, quads[i].points.Select(m => new Vector2(verts[m].x, verts[m].z)).ToArray()))
                    {
                        int index = (x * gridsizeY) + y;
                        points[index] = new Point(pos, index, quads[i].id);
                        if (quadtopoints.ContainsKey(quads[i].id))
                            quadtopoints[quads[i].id].Add(index);
                        else
                        {
                            var list = new List<int>();
                            list.Add(index);
                            quadtopoints.Add(quads[i].id, list);
                        }
                        break;
                    }
                }
            }
        }
        for (int x = 0; x < gridsizeX; x++)
        {
            for (int y = 0; y < gridsizeY; y++)
            {
                var index = (x * gridsizeY) + y;
                // The four direct neighbours only, with no diagonals. Rows past the column's ends
                // are -1; out-of-range and Null points are dropped below.
                var renbours = new int[] { ((x + 1) * gridsizeY) + y, ((x - 1) * gridsizeY) + y, y + 1 < gridsizeY ? (x * gridsizeY) + (y + 1) : -1, y > 0 ? (x * gridsizeY) + (y - 1) : -1 };
                // Default points also have no neighbours list, so skipping Null points is required
                // here.
                if (!points[index].Null)
                {
                    for (int j = 0; j < renbours.Length; j++)
                    {
                        if (renbours[j] >= 0 && renbours[j] < points.Length && !points[renbours[j]].Null)
                            points[index].neighbours.Add(renbours[j]);
                    }
                }
            }
        }
        // Starts all false; static obstacles fill it.
        staticpointdata = new bool[points.Length];
    }
    /// <summary>
    /// Maps a local xz position straight to a grid index by proportion of the bounds. z is inverted
    /// to match row order. Example: with 20 by 10 cells, position (0,0) gives x 10, y 5 and index
    /// 205. The last column and row take the positions past them. The result is not checked
    /// against Null.
    /// </summary>
    private int GetClosestPoint(Vector2 pnt)
    {
        var x = Mathf.Min(gridsizeX - 1, Mathf.CeilToInt(gridsizeX * Mathf.InverseLerp(-areaextents.x, (areaextents.x), pnt.x)));
        var y = Mathf.Min(gridsizeY - 1, Mathf.CeilToInt(gridsizeY * Mathf.InverseLerp((areaextents.y), -areaextents.y, pnt.y)));
        return ((x * gridsizeY) + y);
    }
    /// <summary>
    /// Returns the given quad's grid point nearest to pnt, starting from the quad's first point and
    /// keeping the earlier one on ties. Precondition: InitPoints placed at least one point in that
    /// quad, because the dictionary lookup and points_[0] need it.
    /// </summary>
    private int GetClosestPoint(int quadid, Vector2 pnt)
    {
        var points_ = quadtopoints[quadid];
        var f = points_[0];
        for (int i = 0; i < points_.Count; i++)
        {
            if ((points[points_[i]].pos - pnt).magnitude < (points[f].pos - pnt).magnitude)
                f = points_[i];
        }
        return f;
    }

    /// <summary>
    /// Remove then Add keeps a single entry and moves it to the end. InitLinks reads this list in
    /// Start, so linkers registered later are not mapped.
    /// </summary>
    public void RegisterLink(PathLinker linker)
    {
        linkers.Remove(linker); //ensure no doubles
        linkers.Add(linker);
    }
    /// <summary>
    /// Maps a target finder to the linker chains InitLinks found that reach it; GetPath needs an
    /// entry here to path into another finder.
    /// </summary>
    Dictionary<PathFinder, List<List<PathLinker>>> finderToLinks = new Dictionary<PathFinder, List<List<PathLinker>>>();
    /// <summary>
    /// Starts a search and returns its session id, with the start taken into this finder's local
    /// space and the end into target's. Unity runs the coroutine up to its first yield inside
    /// StartCoroutine, so when target has no recorded chain the callback reports failure before
    /// GoTo returns. The callback gets the session id, success, world points, and a flag set on the
    /// last leg's result and on that early failure.
    /// </summary>
    public int GoTo(Vector3 stpos, Vector3 endpos, PathFinder target, Action<int, bool, Vector3[], bool> callback, out Action cancel)
    {
        stpos = transform.InverseTransformPoint(stpos);
        endpos = target.transform.InverseTransformPoint(endpos);
        sessions += 1;
        var corut = StartCoroutine(GetPath(sessions, stpos, endpos, target, callback));
        var currsession = sessions;
        // Stops the coroutine and releases its slot only if it was counted. A session that already
        // ended was removed from sessionStarted, so corutcount is not decremented twice.
        cancel = () =>
        {
            if (corut != null)
            {
                StopCoroutine(corut);
                if (sessionStarted.ContainsKey(currsession) && sessionStarted[currsession])
                {
                    sessionStarted.Remove(currsession);
                    corutcount--;
                }
            }
        };
        return currsession;
    }
    /// <summary>
    /// Orders two positions so the shorter vector comes first, which makes an edge key independent
    /// of endpoint order unless both have equal magnitude.
    /// </summary>
    struct Vec
    {
        public Vector3 x;
        public Vector3 y;
        public Vec(Vector3 xq, Vector3 yq)
        {
            if (xq.magnitude > yq.magnitude)
            {
                x = yq;
                y = xq;
            }
            else
            {
                x = xq;
                y = yq;
            }
        }
    }

    /// <summary>
    /// A quad: its distinct vertex indices, four outline edges, the two triangle numbers of its
    /// pair, and the ids of adjacent quads.
    /// </summary>
    struct Patch
    {
        public int id;
        public Vector3 center;
        public int[] points; //verts in the patch
        public Vector2Int[] edges;
        public int[] tris; //tri in the patch
        public List<int> neighbours;
        /// <summary>
        /// Averages the first four vertex indices, so points needs at least four entries or this
        /// throws.
        /// </summary>
        void CalculateCenter(Vector3[] verts)
        {
            center.x = (verts[points[0]].x + verts[points[1]].x + verts[points[2]].x + verts[points[3]].x) / 4f;
            center.y = (verts[points[0]].y + verts[points[1]].y + verts[points[2]].y + verts[points[3]].y) / 4f;
            center.z = (verts[points[0]].z + verts[points[1]].z + verts[points[2]].z + verts[points[3]].z) / 4f;
        }
        public Patch(int id, Vector3[] verts, int[] points, Vector2Int[] edges, int ftri, int stri)
        {
            this.edges = edges;
            this.id = id;
            this.points = points; tris = new int[]{ ftri, stri };
            neighbours = new List<int>();
            center = new Vector3();
            CalculateCenter(verts);
        }
    }

    /// <summary>
    /// Runs one search leg per loop iteration: NextLeg sets tfinder, stpoint and tgpoint,
    /// BPFApproach fills path_, and the result is reported before the next leg starts. A search
    /// within the same finder is a single leg.
    /// </summary>
    IEnumerator GetPath(int sessionid, Vector3 startPoint, Vector3 targetPoint, PathFinder target, Action<int, bool, Vector3[], bool> callback)
    {
        Vector2 stpoint, tgpoint;
        PathFinder tfinder;
        List<PathLinker> looplist;
        int rqcounter;
        pathi.Clear();
        // Marked as waiting (false) until a slot is taken below.
        sessionStarted.Remove(sessionid);
        sessionStarted.Add(sessionid, false);
        while (corutcount >= maxcoruts)
            yield return null;

        var st_point = new Vector2(startPoint.x, startPoint.z);
        var tg_point = new Vector2(targetPoint.x, targetPoint.z);
        stpoint = st_point; tgpoint = tg_point;
        looplist = null;
        // Across finders, the route needs a linker chain recorded for target.
        if (target != this)
        {
            if (!finderToLinks.ContainsKey(target))
            {
                callback(sessionid, false, null, true);
                yield break;
            }
            int cptr = 0;
            var targetList = finderToLinks[target];
            //we need to find closest to the new start pos
            targetList.Modify((x, y) =>
            {
                var mergep = transform.InverseTransformPoint(x[0].transform.position);
                var mvec = new Vector2(mergep.x, mergep.z);
                var tg = transform.InverseTransformPoint(targetList[cptr][0].transform.position);
                if ((stpoint - mvec).magnitude < (stpoint - new Vector2(tg.x, tg.z)).magnitude)
                    cptr = y;
            });
            looplist = new List<PathLinker>(targetList[cptr]);
            //account for transitionals
            for (int i = 1; i < looplist.Count - 1; i += 2)
            {
                if (looplist[i].path != looplist[i + 1].path)
                {
                    looplist.Insert(i, looplist[i]);
                }
            }
        }
        rqcounter = 0;
        tfinder = this;

        // corutcount rises only after this yield, and only then is the session marked as counted.
        yield return null;
        corutcount += 1;
        sessionStarted[sessionid] = true;
        bool repeat = true;
        while (repeat)
        {
            // NextLeg runs before each search and returns false for the final leg, which ends the
            // loop after that leg.
            repeat = NextLeg();
            List<int> path_ = new List<int>();

            IEnumerator BPFApproach()
            {
                // One node per grid point, indexed like points.
                var patches = new Node[tfinder.points.Length];
                for (int i = 0; i < tfinder.points.Length; i++) { patches[tfinder.points[i].id] = new Node(tfinder.points[i].id); }
                yield return null;
                int tg_pt = tfinder.GetClosestPoint(tgpoint);
                var st_pt = tfinder.GetClosestPoint(stpoint);
                // A start off the mesh has no neighbours: the leg finds no path.
                if (tfinder.points[st_pt].Null) yield break;
                // A* that scans the whole open set for the lowest fcost; fcost is gcost plus the
                // straight distance to the target point.
                var openlist = new HashSet<int>();
                var closelist = new HashSet<int>();
                openlist.Add(st_pt);
                patches[st_pt].gcost = 0;
                patches[st_pt].fcost = patches[st_pt].gcost + (tfinder.points[st_pt].pos - tfinder.points[tg_pt].pos).magnitude;
                int yieldPas = 0;
                while (openlist.Count > 0)
                {
                    // One yield per 51 expansions spreads a long search over several frames.
                    yieldPas++;
                    if (yieldPas > 50)
                    {
                        yieldPas = 0;
                        yield return null;
                    }

                    // On ties, the first element met is kept.
                    var cPatch = openlist.ElementAt(0);
                    foreach (var patch in openlist)
                    {
                        if (patches[patch].fcost < patches[cPatch].fcost) cPatch = patch;
                    }
                    // At the target, following prevpatch_id back to the -1 at the start gives
                    // path_ in target-to-start order. A start equal to the target gives a single
                    // point.
                    if (cPatch == tg_pt)
                    {
                        var targ = tg_pt;
                        while (targ != -1)
                        {
                            path_.Add(patches[targ].patch_id);
                            targ = patches[targ].prevpatch_id;
                        }
                        break;
                    }
                    openlist.Remove(cPatch);
                    closelist.Add(cPatch);
                    var nbours = tfinder.points[patches[cPatch].patch_id].neighbours;
                    foreach (var p in nbours)
                    {
                        // Locked points are never entered, so a locked, Null or unconnected target
                        // empties the open set and the leg fails.
                        if (tfinder.points[p].locked) continue;
                        var alreadyClosed = closelist.Contains(p);
                        patches[p].gcost = (tfinder.points[st_pt].pos - tfinder.points[p].pos).magnitude;
                        var migcost = patches[cPatch].gcost + (tfinder.points[patches[cPatch].patch_id].pos - tfinder.points[p].pos).magnitude;
                        if (alreadyClosed && migcost >= patches[p].gcost) continue;
                        else if (!alreadyClosed || migcost < patches[p].gcost)
                        {
                            // Records cPatch as the parent and queues p; a closed point can be
                            // reopened here.
                            patches[p].prevpatch_id = patches[cPatch].patch_id;
                            patches[p].gcost = migcost;
                            patches[p].fcost = patches[p].gcost + (tfinder.points[tg_pt].pos - tfinder.points[p].pos).magnitude;
                            if (!openlist.Contains(p)) openlist.Add(p);
                        }
                    }
                }
            }

            // Steps the nested search by hand and yields one frame for each yield of the search.
            var btr = BPFApproach();
            while (btr.MoveNext())
                yield return null;
            // Thinning keeps the first entry, every second entry from index 2 up to the one before
            // last, and then the last. Example: six entries give indices 0, 2, 4, 5. A single
            // entry is added twice.
            if (path_.Count > 0)
            {
                var plst = new List<int>();
                plst.Add(path_[0]);
                for (int i = 2; i < path_.Count - 1; i += 2)
                {
                    plst.Add(path_[i]);
                }
                plst.Add(path_[path_.Count - 1]);
                // ToArray runs ToWorld now, while tfinder is still this leg's finder; Reverse
                // restores start-to-target order.
                var pthi = plst.Select(ToWorld).Reverse().ToArray();
                callback(sessionid, true, pthi, !repeat);
            }
            else
            {
                // A failed leg ends the session, and the remaining legs are not searched.
                callback(sessionid, false, null, false);
                EndSession();
                yield break;
            }
        }
        EndSession();

        // Releases the slot taken before the loop.
        void EndSession()
        {
            corutcount -= 1;
            sessionStarted.Remove(sessionid);
        }

        // Example with linkers A, B, C, D, where B and C share a finder. The first call searches
        // from the start to A in A's finder and sets rqcounter to 2. The second searches from B to
        // C in C's finder and sets it to 4. The third searches from D to the target in D's finder
        // and returns false.
        bool NextLeg()
        {
            if (target == this) return false;
            if (rqcounter == 0) //only for the first index (intraconnection)
            {
                stpoint = st_point;
                var trans = looplist[rqcounter].path.transform.InverseTransformPoint(looplist[rqcounter].transform.position);
                tgpoint = new Vector2(trans.x, trans.z);
                tfinder = looplist[rqcounter].path;
                rqcounter += 2;
                return true;
            }
            var last = looplist.Count - 1;
            if (rqcounter < last)
            {
                var pos = looplist[rqcounter - 1].path.transform.InverseTransformPoint(looplist[rqcounter - 1].transform.position);
                var opos = looplist[rqcounter].path.transform.InverseTransformPoint(looplist[rqcounter].transform.position);
                stpoint = new Vector2(pos.x, pos.z);
                tgpoint = new Vector2(opos.x, opos.z);
                tfinder = looplist[rqcounter].path;
                rqcounter += 2;
                return true;
            }
            else //last one
            {
                var trans = looplist[last].path.transform.InverseTransformPoint(looplist[last].transform.position);
                stpoint = new Vector2(trans.x, trans.z);
                tgpoint = tg_point;
                tfinder = looplist[last].path;
                rqcounter++;
                return false;
            }
        }

        // Converts a grid index of the current tfinder to world space, with height forced to 0
        // both before and after the transform.
        Vector3 ToWorld(int x)
        {
            var pt = tfinder.transform.TransformPoint(new Vector3(tfinder.points[x].pos.x, 0, tfinder.points[x].pos.y));
            return new Vector3(pt.x, 0, pt.z);
        }
    }
    /// <summary>
    /// Search state for one grid point; a prevpatch_id of -1 marks the start or an unreached point.
    /// </summary>
    public struct Node
    {
        public int patch_id, prevpatch_id;
        public float gcost, fcost;
        public void Null() { patch_id = -1; }
        public bool IsNull { get => patch_id == -1; }
        public Node(int id)
        {
            patch_id = id;
            prevpatch_id = -1;
            gcost = 0;
            fcost = 0;
        }
    }
    /// <summary>
    /// A grid point. Only the constructor sets nullpt to 3, so a default struct reports Null and
    /// has no neighbours list; locked keeps searches out of the point.
    /// </summary>
    struct Point
    {
        public bool locked;
        public int id;
        int nullpt;
        public Vector2 pos;
        public int quadid;
        public List<int> neighbours;
        public bool Null { get => nullpt != 3; }
        public Point(Vector2 position, int id, int quadid)
        {
            nullpt = 3;
            pos = position;
            this.id = id;
            this.quadid = quadid;
            neighbours = new List<int>();
            locked = false;
        }
    }
    struct LoadQuad
    {
        public Vector2 point1;
        public Vector2 point2;
        public Vector2 point3;
        public Vector2 point4;
    }
    /// <summary>
    /// Once quads exist, advances counter through the quad indices once per second of summed frame
    /// time and draws pathi as a red polyline.
    /// </summary>
    private void OnDrawGizmos()
    {
        if (quads.Count > 0)
        {
            timer += Time.deltaTime;
            if (timer > 1)
            {
                counter++;
                if (counter >= quads.Count) counter = 0;
                timer = 0;
            }
            Gizmos.color = Color.red;
            if (pathi.Count > 0)
            {
                var last = pathi[0];
                for (int i = 1; i < pathi.Count; i++)
                {
                    Gizmos.DrawLine(last, pathi[i]);
                    last = pathi[i];
                }
            }
        }
    }
    /// <summary>
    /// Returns grid corners for a box around locpos: element 0 comes from the low corner and
    /// element 1 from the high corner, each as a column and a row counted from the top. InverseLerp
    /// clamps, so columns stay in 0..gridsizeX and rows in 0..gridsizeY. Example: with 20 by 10
    /// cells, area extents (5, 2.5) and a box at (0,0) with extents (1.25, 1.25), the result is
    /// (8,8) and (13,3), so callers cover columns 8 to 12 and rows 3 to 7.
    /// </summary>
    public Vector2Int[] GetBlock(Vector2 locpos, Vector2 extents)
    {
        var tgt = locpos - extents;
        var coords = new Vector2Int[2];
        coords[0] = new Vector2Int(Mathf.CeilToInt(gridsizeX * Mathf.InverseLerp(-areaextents.x, (areaextents.x), tgt.x)),
            Mathf.CeilToInt((gridsizeY) * (1 - (Mathf.InverseLerp(-areaextents.y, (areaextents.y), tgt.y)))));
        tgt = locpos + extents;
        coords[1] = new Vector2Int(Mathf.CeilToInt(gridsizeX * Mathf.InverseLerp(-areaextents.x, (areaextents.x), tgt.x)),
            Mathf.CeilToInt((gridsizeY) * (1 - (Mathf.InverseLerp(-areaextents.y, (areaextents.y), tgt.y)))));
        return coords;
    }
    /// <summary>
    /// The next UpdateObstacles rebuilds every dynamic lock without this obstacle.
    /// </summary>
    public void RemoveObstacle(PathObstacle p)
    {
        ignoreboxes.Remove(p);
        changeid++;
    }
    /// <summary>
    /// Rebuilds static coverage from the remaining static boxes, then forces an obstacle update.
    /// </summary>
    public void RemoveStaticObstacle(StaticObstacle ob)
    {
        staticboxes.Remove(ob);
        for (int i = 0; i < staticpointdata.Length; i++)
        {
            staticpointdata[i] = false;
        }
        foreach(var obj in staticboxes.Keys)
        {
            var extents = (Vector2)new Vector3(staticboxes[obj].x, staticboxes[obj].z);
            var _Goblocal = transform.InverseTransformPoint(obj.transform.position);
            var block_pos = new Vector2(_Goblocal.x, _Goblocal.z);
            var block = GetBlock(block_pos, extents);
            // GetBlock clamps the box to the grid, so its rows stay within their columns; the array
            // check drops the column past the last.
            for (int x = block[0].x; x < block[1].x; x++)
            {
                for (int y = block[1].y; y < block[0].y; y++)
                {
                    var indx = (x * gridsizeY) + y;
                    if (indx >= 0 && indx < points.Length)
                    {
                        staticpointdata[indx] = true;
                    }
                }
            }
        }
        // Makes lastchange differ from changeid so UpdateObstacles reruns and resets locked from
        // the new static data, unless requested is set.
        lastchange = changeid-1;
        UpdateObstacles();
    }
    /// <summary>
    /// A box already registered is ignored and keeps its first extents. Coverage and locks are set
    /// at once, and staticpointdata keeps them through ClearObstacles.
    /// </summary>
    public void AddStaticObstacle(StaticObstacle ob, Vector3 extents)
    {
        if (!staticboxes.ContainsKey(ob))
        {
            staticboxes.Add(ob, extents);
            var _Goblocal = transform.InverseTransformPoint(ob.transform.position);
            var block_pos = new Vector2(_Goblocal.x, _Goblocal.z);
            var block = GetBlock(block_pos, new Vector2(extents.x, extents.z));
            for (int x = block[0].x; x < block[1].x; x++)
            {
                // Rows run from block[1].y up to block[0].y because GetBlock counts rows down from
                // the top.
                for (int y = block[1].y; y < block[0].y; y++)
                {
                    var indx = (x * gridsizeY) + y;
                    if (indx >= 0 && indx < points.Length)
                    {
                        staticpointdata[indx] = true;
                        points[indx].locked = true;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Remove then Add replaces the extents of an obstacle already present; the new box takes
    /// effect at the next UpdateObstacles.
    /// </summary>
    public void AddObstacle(PathObstacle p, Vector3 extents)
    {
        ignoreboxes.Remove(p);
        ignoreboxes.Add(p, extents);
        changeid++;
    }

    /// <summary>
    /// Resets every lock to static coverage only.
    /// </summary>
    void ClearObstacles()
    {
        for (int i = 0; i < points.Length; i++)
        {
            points[i].locked = staticpointdata[i];
        }
    }
    /// <summary>
    /// Does nothing unless changeid has moved. Otherwise it rebuilds every dynamic lock from each
    /// box's current position, so a moving obstacle is re-read only after some change bumps
    /// changeid. Searches read locked on each expansion, so a lock change during a running search
    /// affects its remaining steps.
    /// </summary>
    void UpdateObstacles()
    {
        if (requested || lastchange == changeid) return;
        lastchange = changeid;
        ClearObstacles();
        List<LoadQuad> ignqds = new List<LoadQuad>();
        Vector2 horiz = new Vector2(1, 0);
        Vector2 verti = new Vector2(0, 1);

        foreach (var obj in ignoreboxes.Keys)
        {
            // The Vector3 built from x and z converts to a Vector2 holding those two values.
            var extents = (Vector2)new Vector3(ignoreboxes[obj].x, ignoreboxes[obj].z);
            var _Goblocal = transform.InverseTransformPoint(obj.transform.position);
            var block_pos = new Vector2(_Goblocal.x, _Goblocal.z);
            var block = GetBlock(block_pos, extents);
            for (int x = block[0].x; x < block[1].x; x++)
            {
                for (int y = block[1].y; y < block[0].y; y++)
                {
                    var indx = (x * gridsizeY) + y;
                    if (indx >= 0 && indx < points.Length) points[indx].locked = true;
                }
            }
        }
    }

    void FixedUpdate()
    {
        UpdateObstacles();
    }
    int cc = 0;
    /// <summary>
    /// Counts presses of the Space key in cc.
    /// </summary>
    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            cc += 1;
        }
    }
    /// <summary>
    /// GetPatches must run first because InitPoints reads quads, verts and msh from it.
    /// </summary>
    private void Awake()
    {
        GetPatches();
        InitPoints();
    }
    /// <summary>
    /// Takes each registered linker as main and walks the link graph depth first. For each linker
    /// reached, FindLinkPath searches from main for a route to it and stores the linkers on that
    /// route under the reached linker's finder. explored is never cleared, so a linker explored
    /// from an earlier main is not a target for later ones.
    /// </summary>
    void InitLinks()
    {
        HashSet<PathLinker> linkedpaths = new HashSet<PathLinker>();
        HashSet<PathLinker> exploredlinks = new HashSet<PathLinker>();
        HashSet<PathLinker> explored = new HashSet<PathLinker>();

        // Depth-first search from pat that stops once fiis is set. linkedpaths gains each linker
        // on entry and loses it on backtrack, so on success it holds the current route plus the
        // target; exploredlinks prevents revisits within one search.
        void FindLinkPath(PathLinker pat, PathLinker target, ref bool fiis)
        {
            if (!exploredlinks.Add(pat)) return;
            linkedpaths.Add(pat);
            for (int i = 0; i < pat.links.Length; i++) //prioritise for loop across connections
            {
                if (pat.links[i] == target)
                {
                    linkedpaths.Add(pat.links[i]);
                    fiis = true;
                    return;
                }
                FindLinkPath(pat.links[i], target, ref fiis);
                if (fiis) return;
            }
            linkedpaths.Remove(pat);
        }
        // Records a chain for each not-yet-explored neighbour of link, then recurses into that
        // neighbour. The route sets are cleared after each neighbour so every search starts fresh.
        void MapLinks(PathLinker main, PathLinker link)
        {

            explored.Add(link);
            for (int i = 0; i < link.links.Length; i++)
            {
                if (explored.Contains(link.links[i])) continue;
                bool fiis = false;
                FindLinkPath(main, link.links[i], ref fiis);
                if (fiis)
                {
                    if (!finderToLinks.ContainsKey(link.links[i].path))
                    {
                        finderToLinks.Add(link.links[i].path, new List<List<PathLinker>>());
                    }
                    finderToLinks[link.links[i].path].Add(linkedpaths.ToList());
                }
                linkedpaths.Clear();
                exploredlinks.Clear();
                MapLinks(main, link.links[i]);
            }
        }

        for (int i = 0; i < linkers.Count; i++)
        {
            MapLinks(linkers[i], linkers[i]);
        }
    }
    /// <summary>
    /// Runs in Start, after this object's Awake has built the grid.
    /// </summary>
    private void Start()
    {
        InitLinks();
    }

}
