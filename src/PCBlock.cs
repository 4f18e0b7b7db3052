/*
 * Sits on a computer case and tracks which PC parts are attached, decides whether the assembly can
 * run, and draws the wires between parts. Attach and detach notifications fill the part slots and
 * register child pivots named "__<number>". They also try to link pending WireConnected components
 * to free pivots with matching ids. Every wire mesh is merged into the single wireRenderer mesh.
 * After any change, a refresh at the end of the frame re-applies Run with the current state,
 * recomputes ComputerPower and raises onPartsChanged.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;

public class PCBlock : MonoBehaviour, TechnicItem.AttachNotifier, Switcher.ISwitchable
{
    private TechnicItem tch;

    /// <summary>
    /// For each linked wire, holds the meshes it generated and the pivots they end at, with one
    /// entry per point at the same index.
    /// </summary>
    private Dictionary<WireConnected, (Mesh[],Transform[])> wires = new Dictionary<WireConnected, (Mesh[], Transform[])>();
    /// <summary>
    /// Maps every registered pivot to the wire that occupies it (null when free) and to the numeric
    /// id parsed from its name.
    /// </summary>
    private Dictionary<Transform, (WireConnected, int)> pivots = new Dictionary<Transform, (WireConnected, int)>();
    /// <summary>
    /// Wires still waiting for enough free pivots. They are retried whenever a part brings new
    /// pivots.
    /// </summary>
    private HashSet<WireConnected> toLink = new HashSet<WireConnected>();
    /// <summary>
    /// Lists the pivots each attached part contributed, so that detaching the part can release
    /// exactly those pivots.
    /// </summary>
    private Dictionary<Transform, Transform[]> cntsRoot = new Dictionary<Transform, Transform[]>();
    /// <summary>
    /// Scratch set that stops FindPivots from handing out the same pivot twice in one request.
    /// </summary>
    private HashSet<Transform> usedids = new HashSet<Transform>();
    public BezierWire wireCreator;
    public MeshFilter wireRenderer;
    /// <summary>
    /// Non-null while an end-of-frame refresh is queued. Several notifications in the same frame
    /// therefore share one refresh.
    /// </summary>
    private Coroutine endUpdate = null;
    private List<Transform> cntadder = new List<Transform>();
    private List<WireConnected> wrremovab = new List<WireConnected>();
    GlobalLoader loader;

    /// <summary>
    /// Returns the first free pivot with the given id, or null. When several match, dictionary
    /// enumeration order decides which one.
    /// </summary>
    private Transform FindPivot(int id)
    {
        foreach (var item in pivots)
        {
            if (item.Value.Item1 == null && item.Value.Item2 == id)
                return item.Key;
        }

        return null;
    }

    /// <summary>
    /// Picks a distinct free pivot for each requested id, in order. The flag is true only when
    /// every id was matched. For example, ids {3, 3} with a single free "__3" leave res[1] null and
    /// return false.
    /// </summary>
    private (Transform[],bool) FindPivots(int[] id)
    {
        usedids.Clear();
        Transform[] res = new Transform[id.Length];
        int cnt = 0;
        for (int i = 0; i < id.Length; i++)
        {
            foreach (var item in pivots)
            {
                if (!usedids.Contains(item.Key) && item.Value.Item1 == null && item.Value.Item2 == id[i])
                {
                    usedids.Add(item.Key);
                    res[i] = item.Key;
                    cnt++;
                    break;
                }
            }
        }
        return (res, cnt== res.Length);
    }

    /// <summary>
    /// Rebuilds the merged mesh from scratch. The renderer is moved to each wire owner's position,
    /// so matrixReset times localToWorld gives that owner's offset relative to the renderer's
    /// original placement. The local position is restored before the meshes are combined into a
    /// single submesh.
    /// </summary>
    private void UpdateWires()
    {
        var matrixReset = wireRenderer.transform.worldToLocalMatrix;
        var localSav = wireRenderer.transform.localPosition;
        List<CombineInstance> combiners = new List<CombineInstance>();
        wireRenderer.sharedMesh.Clear();
        foreach (var item in wires)
        {
            wireRenderer.transform.position = item.Key.transform.position;
            item.Value.Item1.Modify((Mesh x, int z) =>
            {
                CombineInstance inst = new CombineInstance()
                {
                    mesh = x,
                    subMeshIndex = 0,
                    transform = matrixReset * wireRenderer.transform.localToWorldMatrix
                };
                combiners.Add(inst);
            });
        }
        wireRenderer.transform.localPosition = localSav;
        wireRenderer.sharedMesh.CombineMeshes(combiners.ToArray(), true, true);
    }


    /// <summary>
    /// Destroys the meshes this block generated for its wires.
    /// </summary>
    private void OnDestroy()
    {
        foreach (var item in wires)
        {
            item.Value.Item1.Modify(x =>
            {
                if (x != null)
                    Destroy(x);
            });
        }
    }

    private bool achieved = false;

    public MotherBoard motherBoard { get; private set; }
    public Gpu gpu { get; private set; }
    public Cpu cpu { get; private set; }
    public CpuCooler cpCooler { get; private set; }
    public FrameCooler frCooler { get; private set; }
    public PowerBlock pwblock { get; private set; }

    public List<Ram> rams { get; private set; } = new List<Ram>();
    public List<Hdd> hdds { get; private set; } = new List<Hdd>();
    public List<Ssd> ssds { get; private set; } = new List<Ssd>();

    private List<PCPart> updateableParts = new List<PCPart>();


    /// <summary>
    /// Returns error 7203 in three cases: the GPU, CPU or power block is missing or below 1%
    /// durability; no RAM stick is at 1% or above; or neither an HDD nor an SSD is at 1% or above.
    /// It returns 7202 when the total wattage exceeds the power block's rating.
    /// </summary>
    public bool IsWorking(out int errorCode)
    {
        errorCode = 0;
        bool cnd = true;
        if (gpu == null || gpu.Durability() < 0.01f)
            cnd = false;
        else if (cpu == null || cpu.Durability() < 0.01f)
            cnd = false;
        else if (pwblock == null || pwblock.Durability() < 0.01f)
            cnd = false;
        else if (rams.Count < 1 || !rams.Any(x => x.Durability() >= 0.01f))
            cnd = false;
        if ((hdds.Count < 1 || !hdds.Any(x => x.Durability() >= 0.01f)) && (ssds.Count < 1 || !ssds.Any(x => x.Durability() >= 0.01f)))
            cnd = false;

        if (!cnd)
        {
            errorCode = 7203;
            return false;
        }

        // Missing coolers count as zero watts. The storage and RAM sums include worn-out units
        // too.
        int watt = gpu.watt + cpu.watt +
            rams.Sum(x => x.watt) +
            (cpCooler == null ? 0 : cpCooler.watt) +
            (frCooler == null ? 0 : frCooler.watt) +
            hdds.Sum(x => x.watt) +
            ssds.Sum(x => x.watt);
        if (watt > pwblock.powerWatt)
        {
            errorCode = 7202;
            return false;
        }
            

        return true;
    }

    public bool runned { get; private set; }
    public event Action<bool> onRun = (bool a) => { };

    /// <summary>
    /// The requested state is combined with IsWorking, so asking a broken assembly to run turns it
    /// off. When the state is unchanged, the method returns early and onRun does not fire.
    /// </summary>
    public bool Run(bool run)
    {
        run = run && IsWorking(out _);

        if (run == runned) return runned;

        runned = run;

        onRun(runned);

        if (run)
        {
            // The updater callback ticks the cooler parts and returns runned, which becomes false
            // once the block is stopped.
            loader.Updater(() =>
            {
                updateableParts.Modify(x => x.PartUpdate());
                return runned;
            });
            if (!achieved)
            {
                GlobalLoader.SetAchievement("pcblock");
                achieved = true;
            }
        }


        return runned;
    }

    public ComputerPower compPower { get; private set; }

    public bool swEnabled => runned;
    
    /// <summary>
    /// Does nothing when IsWorking fails, so compPower keeps its previous value. Parts with
    /// durability of 0.3 or more give full output, and below that output drops toward 40%. For
    /// example, durability 0.15 gives Lerp(0.4, 1, 0.5) = 0.7. Each acceleration step adds 20% to
    /// both the output and the heat the CPU needs.
    /// </summary>
    public void SetComputerPower()
    {
        bool res = IsWorking(out int errorCode);
        if (res)
        {
            float proc = cpu.cpuCoeff * Mathf.Lerp(0.4f, 1, cpu.Durability() / 0.3f) * (1 + 0.2f * cpu.cpuAccelerat);
            float gpu = this.gpu.gpuCoeff * Mathf.Lerp(0.4f, 1, this.gpu.Durability() / 0.3f) * (1 + 0.2f * this.gpu.gpuAccelerat);

            float frameCoolCf = 0, cpuCoolCf = 0;

            if (frCooler != null)
                frameCoolCf = frCooler.heatResistCoeff * Mathf.Lerp(0.4f, 1, frCooler.Durability() / 0.3f);
            if (cpCooler != null)
                cpuCoolCf = cpCooler.heatResistCoeff * Mathf.Lerp(0.4f, 1, cpCooler.Durability() / 0.3f);

            // RAM speed is taken from the slowest stick and memory from the sum of all sticks.
            // hasSsd is true whenever any SSD is attached, whatever its wear.
            compPower = new ComputerPower(proc,
                cpu.needHeatResistCoeff * (1 + 0.2f * cpu.cpuAccelerat),
                gpu,
                rams.Min(x => x.ramCf),
                rams.Sum(x => x.memorySizeGb),
                ssds.Count > 0,
                frameCoolCf,
                cpuCoolCf);
        }
    }

    /// <summary>
    /// Wears each attached part by its hourly wear times the hours used, skipping empty single
    /// slots, and then recomputes compPower.
    /// </summary>
    public void MakeOldTick(int useTimeHours)
    {
        PCPart[] parts = new PCPart[] { motherBoard, gpu, cpu, pwblock, cpCooler, frCooler };
        parts.Modify(x => {
            if (x != null) x.UseOnce(x.perHourWear * useTimeHours);
        });
        rams.Modify(x => x.UseOnce(x.perHourWear * useTimeHours));
        hdds.Modify(x => x.UseOnce(x.perHourWear * useTimeHours));
        ssds.Modify(x => x.UseOnce(x.perHourWear * useTimeHours));
        SetComputerPower();
    }

    public event Action onPartsChanged = StreetWalker.emptyDelegate;
    /// <summary>
    /// On attach, a single-slot part replaces the current occupant, and multi-slot parts are
    /// appended. Only coolers enter updateableParts, which the running updater ticks.
    /// </summary>
    public void NotifyAttach(bool attached, TechnicItem tci)
    {
        if (attached)
        {
            switch (tci.GetComponent<PCPart>())
            {
                case MotherBoard x:
                    motherBoard = x;

                    break;
                case Gpu x:
                    gpu = x;
                    break;
                case Cpu x:
                    cpu = x;
                    break;
                case Ram x:
                    rams.Add(x);
                    break;
                case CpuCooler x:
                    cpCooler = x;
                    updateableParts.Add(x);
                    break;
                case FrameCooler x:
                    frCooler = x;
                    updateableParts.Add(x);
                    break;
                case PowerBlock x:
                    pwblock = x;
                    break;
                case Hdd x:
                    hdds.Add(x);
                    break;
                case Ssd x:
                    ssds.Add(x);
                    break;
            }

            // Only parts parented directly to this block contribute pivots. For example, a child
            // "__12" registers id 12, while "__" or "__a" is skipped.
            if(tci.transform.parent == transform)
            {
                cntadder.Clear();
                for (int i = 0; i < tci.transform.childCount; i++)
                {
                    Transform child = tci.transform.GetChild(i);
                    string nm = child.name;
                    if (nm.Length > 2 && nm[0] == '_' && nm[1] == '_' && int.TryParse(nm.Substring(2, nm.Length - 2), out int id))
                    {
                        pivots.Add(child, (null, id));
                        cntadder.Add(child);
                    }
                }
                if(cntadder.Count > 0)
                {
                    // New pivots may complete wires that are waiting, so the pending set is
                    // retried.
                    cntsRoot.Add(tci.transform, cntadder.ToArray());
                    wrremovab.Clear();
                    foreach (var item in toLink)
                    {
                        if (AddWireConnected(item))
                            wrremovab.Add(item);
                    }
                    // Entries are removed after the loop because the set cannot change while it is
                    // being enumerated.
                    wrremovab.Modify(x => toLink.Remove(x));
                    UpdateWires();
                }
            }

            if (tci.GetComponent(typeof(PCLod.IPCLod)) is PCLod.IPCLod lod)
                lod.gPClod.SetPCMesh();

            WireConnected wr;

            // A wire carried by the attached item links at once if matching pivots are free, and
            // otherwise waits in toLink.
            if ((wr = tci.GetComponent<WireConnected>()) != null)
            {
                if (!AddWireConnected(wr))
                    toLink.Add(wr);
                UpdateWires();
            }
        }
        else
        {
            // On detach, a slot is cleared by type alone, without checking that the removed part
            // is the one stored there.
            switch (tci.GetComponent<PCPart>())
            {
                case MotherBoard x:
                    motherBoard = null;
                    break;
                case Gpu x:
                    gpu = null;
                    break;
                case Cpu x:
                    cpu = null;
                    break;
                case Ram x:
                    rams.Remove(x);
                    break;
                case CpuCooler x:
                    cpCooler = null;
                    updateableParts.Remove(x);
                    break;
                case FrameCooler x:
                    frCooler = null;
                    updateableParts.Remove(x);
                    break;
                case PowerBlock x:
                    pwblock = null;
                    break;
                case Hdd x:
                    hdds.Remove(x);
                    break;
                case Ssd x:
                    ssds.Remove(x);
                    break;
            }

            // Wires on the removed part's pivots are unlinked and queued again, so they reconnect
            // when a part with matching pivots returns.
            if (cntsRoot.ContainsKey(tci.transform))
            {
                var removable = cntsRoot[tci.transform];
                for (int i = 0; i < removable.Length; i++)
                {
                    WireConnected mrConnected = pivots[removable[i]].Item1;
                    RemoveWireConnected(mrConnected);
                    pivots.Remove(removable[i]);
                    toLink.Add(mrConnected);
                }
                cntsRoot.Remove(tci.transform);
                UpdateWires();
            }

            if (tci.GetComponent(typeof(PCLod.IPCLod)) is PCLod.IPCLod lod)
                lod.gPClod.SetDefaultMesh();

            WireConnected wr;

            // The detached item's own wire stops waiting and drops its meshes, which frees the
            // pivots it held.
            if ((wr = tci.GetComponent<WireConnected>()) != null)
            {
                toLink.Remove(wr);
                RemoveWireConnected(wr);
                UpdateWires();
            }
        }
        // Only the first notification in a frame schedules the refresh, and later ones rely on it.
        if (endUpdate == null)
        {
            endUpdate = Utils.FrameEnd(() =>
            {
                Run(runned);
                SetComputerPower();
                onPartsChanged();
                endUpdate = null;
            });
        }
    }

    /// <summary>
    /// Returns false only when some connect id lacks a free pivot. A null wire, or one without
    /// points, returns true and stores nothing. The block's rotation is reset to identity while
    /// meshes are built and restored afterwards. Each point i produces one Bezier mesh from
    /// locPoints[i] to the i-th matched pivot, which is then marked as occupied by this wire.
    /// </summary>
    private bool AddWireConnected(WireConnected wr)
    {
        if(wr!= null && wr.locPoints.Length > 0)
        {
            var a = FindPivots(wr.connectId);
            if (!a.Item2)
                return false;

            var old = transform.rotation;
            transform.rotation = Quaternion.identity;

            BezierWire.Point[] points = new BezierWire.Point[2];
            Mesh[] spanws = new Mesh[wr.locPoints.Length];

            wireCreator.transform.position = wr.transform.position;

            for (int i = 0; i < wr.locPoints.Length; i++)
            {
                // takePoints is half the vertex count of the first mesh in this point's pattern.
                wireCreator.takePoints = wr.wirePattern[i][0].Item1.vertexCount / 2;
                wireCreator.pattern = wr.wirePattern[i];
                wireCreator.resolution = wr.resolution[i];
                wireCreator.tangentLen = wr.tangentLen[i];

                points[0] = wr.locPoints[i];

                points[1] = new BezierWire.Point() { trans = a.Item1[i] };
                pivots[a.Item1[i]] = (wr, pivots[a.Item1[i]].Item2);
                wireCreator.points = points;

                wireCreator.GetMesh();

                spanws[i] = wireCreator.currentMesh;
            }
            wires.Add(wr, (spanws, a.Item1));
            transform.rotation = old;
        }
        return true;
    }

    /// <summary>
    /// Destroys the wire's meshes and marks its pivots free again, keeping their ids.
    /// </summary>
    private void RemoveWireConnected(WireConnected wr)
    {
        if (wr!= null && wires.ContainsKey(wr))
        {
            var t = wires[wr];
            t.Item1.Modify(x =>
            {
                if (x != null)
                    Destroy(x);
            });
            t.Item2.Modify(x =>
            {
                pivots[x] = (null, pivots[x].Item2);
            });
            wires.Remove(wr);
        }
    }

    /// <summary>
    /// A dynamic mesh suits the repeated rebuilds in UpdateWires. Registering with the TechnicItem
    /// is what routes attach notifications here.
    /// </summary>
    private void Awake()
    {
        loader = Sing<GlobalLoader>.get;
        tch = GetComponent<TechnicItem>();
        Mesh me = new Mesh();
        me.MarkDynamic();
        wireRenderer.sharedMesh = me;
        tch.notifiers.Add(this);
    }

    /// <summary>
    /// When switching on, it checks again after a LateStart delay of 1 and shows the error code if
    /// the assembly is not working.
    /// </summary>
    public void Switch(bool state)
    {
        Run(state);
        if (state)
            Utils.LateStart(1, this, () =>
            {
                if (!IsWorking(out int code))
                {
                    Sing<ErrorHandler>.get.ShowError(code);
                }
            });
    }
}
