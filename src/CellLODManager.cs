/*
 * Hides and shows CellLOD objects by their distance, in grid cells, from the player's cell.
 * Objects are bucketed into a fixed square grid by world x and z. When UpdatePlayerPos sees the
 * player change cells, the next LateUpdate recomputes distances for cells entering or leaving the
 * view square and queues visibility changes, applying ten per frame. Delayed registrations and a
 * periodic re-registration of every known object also run from LateUpdate. Awake builds the grid,
 * so it must run before any registration or lookup.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

using min = UnityEngine.Mathf;

public class CellLODManager : MonoBehaviour, IFloatingOrigin
{
    /// <summary>
    /// Half-width of the scanned square: 5 gives an 11 by 11 block of 121 cells.
    /// </summary>
    public int viewCells = 5;
    public float cellSize = 5f;
    public class Cell
    {
        public List<CellLOD> objects = new List<CellLOD>();
        /// <summary>
        /// Chebyshev distance from the player's cell, written only when LateUpdate scans this cell;
        /// it starts at 10, and cells that leave the scan keep their last value.
        /// </summary>
        public int celldist;
        public Vector3 center;
        public readonly int x;
        public readonly int y;
        public Cell(Vector3 center, int x, int y)
        {
            this.center = center;
            this.x = x;
            this.y = y;
            celldist = 10;
        }
    }
    Cell[,] cells;
    /// <summary>
    /// 201 cells per axis, with index 100 at world zero.
    /// </summary>
    const int cellsz = 201;
    /// <summary>
    /// Also the batch size of 100 for the re-registration pass.
    /// </summary>
    const int cnt = 100;
    List<Cell> activeCells = new List<Cell>();
    List<Cell> oldCells = new List<Cell>();
    private GlobalLoader loader;
    /// <summary>
    /// Pending registrations as (object, Time.time when requested, delay).
    /// </summary>
    List<ValueTuple<CellLOD, float, float>> toregister = new List<ValueTuple<CellLOD, float, float>>();
    HashSet<CellLOD> allobjs = new HashSet<CellLOD>();
    List<CellLOD> toshowitems = new List<CellLOD>();
    List<CellLOD> tohideitems = new List<CellLOD>();
    private void Awake()
    {
        loader = Sing<GlobalLoader>.get;
        Sing<FloatingOrigin>.get.agents.Add(this);
        cells = new Cell[cellsz, cellsz];
        for (int i = 0; i < cellsz; i++)
            for (int j = 0; j < cellsz; j++)
                cells[i, j] = new Cell(new Vector3((i - cnt) * cellSize, (j - cnt) * cellSize), i, j);
    }
    Cell GetCellByIndex(int x, int y)
    {
        return cells[x, y];
    }
    public void RegisterCellLOD(CellLOD ld, float delay)
    {
        // Delays over 0.01 seconds are queued, and LateUpdate calls RegisterPos once they elapse.
        if (delay <= 0.01f)
        {
            // Removing from the previous cell first keeps a moved object from being listed in two
            // cells.
            if (ld.mycell != null)
                ld.mycell.objects.Remove(ld);
            Cell c = GetCellByPos(ld.transform.position);
            c.objects.Add(ld);
            ld.mycell = c;
            // Uses the cell's stored distance, which may be the initial 10 for a cell never
            // scanned.
            ld.Show(c.celldist <= ld.cellView);
            allobjs.Add(ld);
        }
        else
            toregister.Add(new ValueTuple<CellLOD, float, float>(ld, Time.time, delay));
    }
    public void DestroyCellLODTotal(CellLOD ld)
    {
        // Only the first pending entry for this object is dropped; visibility is left as is.
        int id = toregister.FindIndex(x => x.Item1 == ld);
        if (id != -1)
            toregister.RemoveAt(id);
        if (ld.mycell != null)
        {
            allobjs.Remove(ld);
            ld.mycell.objects.Remove(ld);
            ld.mycell = null;
        }
    }
    public void DestroyCellLOD(CellLOD ld)
    {
        int id = toregister.FindIndex(x => x.Item1 == ld);
        if (id != -1)
            toregister.RemoveAt(id);
        if (ld.mycell != null)
        {
            allobjs.Remove(ld);
            ld.mycell.objects.Remove(ld);
            ld.mycell = null;
            // Unlike DestroyCellLODTotal, a placed object is shown before release.
            ld.Show(true);
        }
    }
    public Cell GetCellByPos(Vector3 pos)
    {
        // Truncation plus the remainder term rounds to the nearest center: with cellSize 5, x = 8
        // gives 1 + (int)(3 / 2.5) = 2, index 102, and x = -8 gives -1 + (int)(-3 / 2.5) = -2,
        // index 98.
        return cells[(int)(pos.x / cellSize) + cnt + (int)((pos.x % cellSize) / (cellSize / 2)),
            (int)(pos.z / cellSize) + cnt + (int)((pos.z % cellSize) / (cellSize / 2))];
    }
    void LateUpdate()
    {
        if (update)
        {
            // Swapping keeps last view in oldCells so the union also revisits cells that just left
            // view, letting their objects hide.
            var swap = oldCells;
            oldCells = activeCells;
            activeCells = swap;
            activeCells.Clear();
            for (int i = -viewCells; i < viewCells + 1; i++)
            {
                for (int j = -viewCells; j < viewCells + 1; j++)
                {
                    var c = GetCellByIndex(currentCell.x + i, currentCell.y + j);
                    activeCells.Add(c);
                }
            }
            var cellz = activeCells.Union(oldCells);
            // Pending changes from a previous rebuild are dropped; the fresh scan re-queues
            // whatever still differs.
            toshowitems.Clear();
            tohideitems.Clear();
            foreach (Cell c in cellz)
            {
                c.celldist = min.Max(min.Abs(currentCell.x - c.x), min.Abs(currentCell.y - c.y));
                for (int i = 0; i < c.objects.Count; i++)
                {
                    var o = c.objects[i];
                    if (c.celldist <= o.cellView && !o.showed)
                    {
                        toshowitems.Add(o);
                    }
                    if (c.celldist > o.cellView && o.showed)
                    {
                        tohideitems.Add(o);
                    }
                }
            }
          
            update = false;
        }
        if (toshowitems.Count > 0)
        {
            // This local cnt shadows the constant; i returns to 0 after each RemoveAt, so up to 10
            // front items are applied per frame.
            int cnt = min.Min(10, toshowitems.Count);
            for (int i = 0; i < cnt; i++)
            {
                // Destroyed objects are skipped but still removed from the queue.
                if (toshowitems[i] != null)
                    toshowitems[i].Show(true);
                toshowitems.RemoveAt(i);
                i--;
                cnt--;
            }
        }
        if (tohideitems.Count > 0)
        {
            int cnt = min.Min(10, tohideitems.Count);
            for (int i = 0; i < cnt; i++)
            {
                if (tohideitems[i] != null)
                    tohideitems[i].Show(false);
                tohideitems.RemoveAt(i);
                i--;
                cnt--;
            }
        }
        for (int i = 0; i < toregister.Count; i++)
        {
            // Item2 + Item3 is the due time; i steps back after RemoveAt so the next entry is not
            // skipped.
            if (toregister[i].Item2 + toregister[i].Item3 <= Time.time)
            {
                toregister[i].Item1.RegisterPos();
                toregister.RemoveAt(i);
                i--;
            }
        }
        if (updateAllPos)
        {
            // Here cnt is the constant 100: each frame handles the next 100 snapshot entries,
            // skipping null or disabled ones.
            for (int i = min.Min(cntPointer + cnt, updLODs.Length), j = cntPointer; j < i; j++)
            {
                if (updLODs[j] != null && updLODs[j].enabled)
                {
                    updLODs[j].RegisterPos();
                }
            }
            cntPointer += cnt;
            if (cntPointer >= updLODs.Length)
                updateAllPos = false;
        }
        // After 2 seconds without a cell change a new snapshot pass starts.
        uTimer += Time.deltaTime;
        if (uTimer > updateTimer)
        {
            UpdateAllPoses();
            uTimer = 0;
        }
    }
    Cell currentCell;
    bool update = false;
    float uTimer = 0f;
    const float updateTimer = 2f;
    public void UpdatePlayerPos(Vector3 newpos)
    {
        var befc = currentCell;
        currentCell = GetCellByPos(newpos);
        // Cells compare by reference, so moves within one cell trigger nothing.
        if (befc != currentCell)
        {
            update = true;
            uTimer = 0f;
        }
    }
    /// <summary>
    /// Floating-origin shifts change nothing here.
    /// </summary>
    public void UpdateOrigin(Vector3 offset) { }
    bool updateAllPos = false;
    int cntPointer = 0;
    CellLOD[] updLODs;
    void UpdateAllPoses()
    {
        updateAllPos = true;
        cntPointer = 0;
        // A snapshot, so registrations during the pass do not disturb the walk.
        updLODs = allobjs.ToArray();
    }
    public void ReturnPosition()
    {
        Utils.LateStart(1, UpdateAllPoses);
        uTimer = 0;
    }
}
