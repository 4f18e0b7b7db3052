/*
 * Packs the x-by-z footprints of mesh renderers' world bounds into a rectangular floor region and
 * moves the renderers there, stacking short renderers of the same mesh into columns. Start sorts
 * the items by footprint, largest first, and seeds one free area. Pack puts each item into the
 * smallest free area that holds it and splits the rest into two strips. PackItems or Add then move
 * the renderers, and Delete returns an area placed by Add to the free list. Start must run first,
 * because it creates every list and dictionary the other methods use.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public struct BinPacking
{
    /// <summary>
    /// Items to pack: each is either a lone renderer or the base of a column, sorted by current
    /// footprint area, largest first.
    /// </summary>
    MeshRenderer[] rnds;
    /// <summary>
    /// Bounds of the items, sorted the same way; Pack walks this array and rnds by the same index.
    /// </summary>
    Bounds[] bnds;

    /// <summary>
    /// bns needs at least one renderer, since minArea reads the last sorted bound. Every renderer
    /// no taller than maxheight/2 needs a MeshFilter. Shorter renderers that share a sharedMesh are
    /// stacked into columns whose summed height stays within maxheight, and only each column's base
    /// is packed.
    /// </summary>
    public void Start(Vector3 stpos, float maxheight, Vector2 putArea, MeshRenderer[] bns)
    {
        started = true;
        startpos = stpos;
        column = new Dictionary<MeshRenderer, ColumnData>();

        putAreas = new List<PutArea>();
        results = new List<ResultRect>();
        putAreas.Add(new PutArea(Vector2.zero, putArea));

        List<MeshRenderer> rnds = new List<MeshRenderer>();
        List<Bounds> bnds = new List<Bounds>();

        Dictionary<Mesh, ColumnData> meshcols = new Dictionary<Mesh, ColumnData>();

        this.bnds = bns.Select((x) => x.bounds).ToArray();
        for (int i = 0; i < this.bnds.Length; i++)
        {
            // Example: with maxheight 3, an item 1.6 tall is packed alone, while items 1.0 tall of
            // one mesh form columns of up to three.
            if (this.bnds[i].size.y * 2 > maxheight)
            {
                rnds.Add(bns[i]);
                bnds.Add(this.bnds[i]);
            }
            else
            {
                var mf = bns[i].GetComponent<MeshFilter>();
                Mesh m = mf.sharedMesh;

                if (meshcols.ContainsKey(m))
                {
                    // The column is full, so it is stored under its base, and this renderer starts
                    // a new column and becomes a packed item itself.
                    if (!meshcols[m].AddRenderer(maxheight, bns[i], this.bnds[i].size.y))
                    {
                        ColumnData colm = meshcols[m];
                        meshcols.Remove(m);
                        column.Add(colm.mainRend, colm);
                        meshcols.Add(m, new ColumnData() { mainRend = bns[i], bound = this.bnds[i], allheight = this.bnds[i].size.y });
                        rnds.Add(bns[i]);
                        bnds.Add(this.bnds[i]);
                    }
                }
                else
                {
                    ColumnData data = new ColumnData() { mainRend = bns[i], bound = this.bnds[i], allheight = this.bnds[i].size.y };
                    meshcols.Add(m, data);
                    rnds.Add(data.mainRend);
                    bnds.Add(data.bound);
                }
            }

            
        }

        foreach (var item in meshcols.Values)
        {
            column.Add(item.mainRend,item);
        }

        this.rnds = rnds.OrderByDescending(x => { Bounds b = x.bounds; return b.size.x * b.size.z; }).ToArray();
        this.bnds = bnds.OrderByDescending((x) => x.size.x * x.size.z).ToArray();

        // Smallest footprint of any item; PackOne drops free strips smaller than this because no
        // item could fill them.
        minArea = this.bnds[this.bnds.Length - 1].size.x * this.bnds[this.bnds.Length - 1].size.z;

        addKeys = new Dictionary<MeshRenderer, ResultRect>();
    }
    /// <summary>
    /// Packs one renderer into the free areas left by earlier packing and moves it at once. On
    /// success its placement replaces any earlier one recorded for it; on failure nothing moves.
    /// </summary>
    public bool Add(MeshRenderer m_r)
    {
        ResultRect rst;
        if (PackOne(m_r,m_r.bounds,null,out rst))
        {
            addKeys.Remove(m_r);
            addKeys.Add(m_r, rst);
            PackOneItem(rst, startpos);
            return true;
        }
        return false;
    }
    /// <summary>
    /// Only placements made by Add can be removed. The area given back has the renderer's placed
    /// size and position, and the renderer itself is not moved.
    /// </summary>
    public bool Delete(MeshRenderer m_r)
    {
        if (!addKeys.ContainsKey(m_r))return false;
        ResultRect rr = addKeys[m_r];
        addKeys.Remove(m_r);
        putAreas.Add(rr.putar);
        return true;
    }

    Vector3 startpos;

    public bool started;

    void MergeAreas()
    {
        List<PutArea> fits = new List<PutArea>();

        Dictionary<Vector2, List<int>> samey = new Dictionary<Vector2, List<int>>();
        Dictionary<Vector2, List<int>> samex = new Dictionary<Vector2, List<int>>();

        for (int i = putAreas.Count, j = 0; j < i; j++)
        {
            PutArea item = putAreas[j];

            Vector2 yk = new Vector2(item.pos.y, item.size.y);
            Vector2 xk = new Vector2(item.pos.x, item.size.x);

            if (samex.ContainsKey(xk))
            {
                samex[xk].Add(j);
            }
            else
            {
                List<int> anl = new List<int>();
                anl.Add(j);
                samex.Add(xk, anl);
            }

            if (samey.ContainsKey(yk))
            {
                samey[yk].Add(j);
            }
            else
            {
                List<int> anl = new List<int>();
                anl.Add(j);
                samey.Add(yk, anl);
            }
        }
    }
    /// <summary>
    /// Best fit: scans each free area for the smallest one that holds the footprint, first as is
    /// and then turned 90 degrees, with 0.005 slack per side. An area that doesn't fit keeps tsArea
    /// at int.MaxValue and so never beats smallArea.
    /// </summary>
    bool PackOne(MeshRenderer ren, Bounds bn, List<PutArea> outPuts, out ResultRect reslt)
    {
        reslt = new ResultRect();
        // find the smallest area that rection can fit
        int areaIndex = int.MaxValue;

        float smallArea = int.MaxValue;
        bool rotated = false;

        Vector2 bxsz = new Vector2(bn.size.x, bn.size.z);

        for (int i = 0; i < putAreas.Count; i++)
        {
            PutArea ar = putAreas[i];

            bool rotate = false;
            float tsArea = int.MaxValue;

            if (bxsz.x - ar.size.x <= 0.005f && bxsz.y - ar.size.y <= 0.005f)
            {
                tsArea = (ar.size.x * ar.size.y);
                rotate = false;
            }
            else if (bxsz.x - ar.size.y <= 0.005f && bxsz.y - ar.size.x <= 0.005f)
            {
                tsArea = (ar.size.x * ar.size.y);
                rotate = true;
            }

            if (tsArea < smallArea)
            {
                smallArea = tsArea;
                areaIndex = i;
                rotated = rotate;
            }
        }

        if (areaIndex == int.MaxValue)
        {
            return false; // there is no area that bounds can fit in
        }
        Vector2 sz = rotated ? new Vector2(bxsz.y, bxsz.x) : bxsz;
        PutArea tmp = putAreas[areaIndex];

        // Keeps the area's corner but takes the placed size; Delete later returns this rectangle.
        PutArea rputArea = tmp;
        rputArea.size = sz;
        reslt = new ResultRect(rputArea, bn, ren, putAreas[areaIndex].pos, rotated ? 90 : 0);


        if (outPuts!=null)outPuts.Add(tmp);

        // remove the fitted area and add 2 others for every side of this fitted area
        putAreas.RemoveAt(areaIndex);

        // Guillotine split: one strip to the right of the item, as tall as the item, and one strip
        // above it, across the area's full width. Example: a 10x6 area at (0,0) that takes a 4x3
        // item leaves (4,0) size 6x3 and (0,3) size 10x3.
        PutArea[] ars = new PutArea[]
        {
            new PutArea(new Vector2(tmp.pos.x+sz.x,tmp.pos.y),new Vector2(tmp.size.x-sz.x,sz.y)),
            new PutArea(new Vector2(tmp.pos.x,sz.y+tmp.pos.y),new Vector2(tmp.size.x,tmp.size.y-sz.y)),
        };

        for (int i = 0; i < ars.Length; i++)
        {
            float anm = ars[i].size.x * ars[i].size.y;
            if (anm >= minArea) { putAreas.Add(ars[i]);if (outPuts!=null)outPuts.Add(ars[i]); }
        }

        return true;
    }
    /// <summary>
    /// Tries each sorted item once; items that fit nowhere go to exbounds. Successes are appended
    /// to the results field, so results from earlier calls stay in the list that is returned.
    /// </summary>
    public List<ResultRect> Pack(out List<MeshRenderer> exbounds, out List<PutArea> outPuts)
    {
        exbounds = new List<MeshRenderer>();
        outPuts = new List<PutArea>();
        for (int i = 0; i < bnds.Length; i++)
        {
            ResultRect r_t;
            if (!PackOne(rnds[i],bnds[i],outPuts,out r_t))
            {
                exbounds.Add(rnds[i]);
                continue;
            }
            else results.Add(r_t);
        }
        
        return results;
    }
    /// <summary>
    /// Measures the offset from pivot to bounds centre, both unrotated and after a 90 degree turn
    /// about up, by turning there and back. It then turns the renderer by rot relative to its
    /// current rotation and places it so its footprint corner lands at pos from startpos and its
    /// bottom sits on startpos.y. With rot 90 the x and z extents swap.
    /// </summary>
    void PackOneItem(ResultRect r,Vector3 startpos)
    {
        Vector3 dsntr = default;
        Vector3 dsntr2 = default;

        dsntr = r.bnd.center - r.rend.transform.position;
        r.rend.transform.Rotate(Vector3.up, 90);
        dsntr2 = r.rend.bounds.center - r.rend.transform.position;
        r.rend.transform.Rotate(Vector3.up, -90);

        r.bnd = r.rend.bounds;
        Bounds bnd = r.bnd;

        r.rend.transform.Rotate(Vector3.up, r.rot);
        r.rend.transform.position = startpos +
            new Vector3(r.pos.x + (r.rot == 90 ? bnd.extents.z : bnd.extents.x), 0, r.pos.y + (r.rot == 90 ? bnd.extents.x : bnd.extents.z)) -
            (r.rot==90?dsntr2:dsntr) + Vector3.up * bnd.extents.y;
        if (column.ContainsKey(r.rend))
        {
            MeshRenderer m_r = r.rend;
            ColumnData dt = column[m_r];
            // Stacked renderers go above the base at whole multiples of the base's height and take
            // its rotation.
            for (int i = dt.rends.Count, h = 0; h < i; h++)
            {
                dt.rends[h].transform.position = m_r.transform.position + Vector3.up * (bnd.size.y * (h + 1));
                dt.rends[h].transform.rotation = m_r.transform.rotation;
            }
        }
    }
    public void PackItems(out List<MeshRenderer> exbounds, out List<PutArea> outPuts)
    {
        List<ResultRect> results = Pack(out exbounds,out outPuts);

        for (int i = results.Count, j = 0; j < i; j++)
        {
            PackOneItem(results[j], startpos);
        }
        // The count is taken before the loop, so renderers appended here are not checked again.
        for (int i = exbounds.Count, j = 0; j < i; j++)
        {
            if (column.ContainsKey(exbounds[j]))
            {
                exbounds.AddRange(column[exbounds[j]].rends);
            }
        }
    }
    private float minArea;

    /// <summary>
    /// Rectangle on the packing plane: pos is its corner, with x along world x and y along world z,
    /// relative to startpos.
    /// </summary>
    public struct PutArea
    {
        public Vector2 pos, size;
        public PutArea(Vector2 p, Vector2 s)
        {
            pos = p; size = s;
        }
    }
    public struct ResultRect
    {
        public Bounds bnd;
        public MeshRenderer rend;
        public Vector2 pos;
        public int rot;
        public PutArea putar;
        public ResultRect(PutArea p, Bounds b, MeshRenderer rend, Vector2 pos, int rot)
        {
            putar = p;
            bnd = b;
            this.rend = rend;
            this.pos = pos;
            this.rot = rot;
        }
    }
    Dictionary<MeshRenderer,ResultRect> addKeys;

    List<PutArea> putAreas;

    /// <summary>
    /// One stack of renderers that share a mesh: mainRend is packed, rends sit on it, and allheight
    /// is their summed height.
    /// </summary>
    class ColumnData
    {
        public List<MeshRenderer> rends = new List<MeshRenderer>();
        public MeshRenderer mainRend;
        public Bounds bound;

        public float allheight;
        /// <summary>
        /// Refuses the renderer and leaves the column unchanged when it would push the total past
        /// maxheight; a total exactly equal to maxheight is allowed.
        /// </summary>
        public bool AddRenderer(float maxheight,MeshRenderer rende, float ySize)
        {
            if (allheight + ySize > maxheight)
            {
                return false;
            }
            rends.Add(rende);
            allheight += ySize;
            return true;
        }
    }
    List<ResultRect> results;
    /// <summary>
    /// Maps each column base to its column, so placing or rejecting the base also moves or reports
    /// the renderers stacked on it.
    /// </summary>
    Dictionary<MeshRenderer, ColumnData> column;
}
