/*
 * A part that attaches to another TechnicItem whose code equals its parentcode, wears out and can
 * be inspected. For non-notitem parts, AttachItem moves the part into the parent's pose, removes
 * its Item component and holds it with a FixedJoint or with kinematic trigger colliders; each
 * attach then notifies every ancestor's notifiers up the chain, and DetachItem reverses it.
 * Wear-tear, clamped to 0..1, selects a material from mats and is stored through Json opt-in
 * fields, while the Saver hooks record and restore the parent link. With examineWear set, holding
 * the mouse button on a loose part fills a bar, then shows the estimated wear.
 */
using Club.Saves;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class TechnicItem : Raycast, IBoxed, ISaveable
{
    /// <summary>
    /// Key into techDescrs, which AttachItem indexes directly, so it must be gaech, vertka or
    /// handput; handput parts keep their tag when attached.
    /// </summary>
    public string usedTag = Tags.gaech;
    /// <summary>
    /// AttachItem accepts only an attacher whose code equals this; when saving, notitem children
    /// with parentcode 0 or less also count as belonging to the root.
    /// </summary>
    public int parentcode = -1;
    [Header("True - used fixedJoint  False - used (isKinematic = true && isTrigger = true)")]
    public bool isfixed = false;
    /// <summary>
    /// Per-parent placements matched against the parent's id; the first entry with that itemid
    /// wins.
    /// </summary>
    [SerializeField] ConnectParent[] cntPoses;
    [HideInInspector]
    public float castDistance = 2.2f;
    /// <summary>
    /// Renderer material slot that UpdateObject replaces; 0 or less replaces sharedMaterial
    /// instead.
    /// </summary>
    public int matIndex = 0;
    /// <summary>
    /// -1 for notitem parts, otherwise the Item's id; AttachItem looks up a connect pose only when
    /// the parent's id is above 0.
    /// </summary>
    public int id { get; private set; }
    /// <summary>
    /// Prompt codes and cursor that the highlighter shows once a part is attached, keyed by
    /// usedTag.
    /// </summary>
    public static Dictionary<string, (ItemDescriptor.Code[] code, CursorType cursor)> techDescrs =
       new Dictionary<string, (ItemDescriptor.Code[] code, CursorType cursor)>();

    static TechnicItem()
    {
        techDescrs.Add(Tags.gaech, (new ItemDescriptor.Code[] { new ItemDescriptor.Code(8795, nameof(Controls.MouseHit)) }, CursorType.Wrench));
        techDescrs.Add(Tags.vertka, (new ItemDescriptor.Code[] { new ItemDescriptor.Code(8795, nameof(Controls.MouseHit)) }, CursorType.Screwdriver));
        techDescrs.Add(Tags.handput, (new ItemDescriptor.Code[] { new ItemDescriptor.Code(183, nameof(Controls.MouseHit)) }, CursorType.Take));
    }

    /// <summary>
    /// Matched against children's parentcode; CanAttach allows only one attachment per code under
    /// the same parent.
    /// </summary>
    public int code;
    /// <summary>
    /// Marks a mount point without an Item: it is never reparented, gets no highlight or wear
    /// materials, and always passes CanAttach.
    /// </summary>
    public bool notitem;
    /// <summary>
    /// Serialized backing value; the property setter clamps every write to 0..1.
    /// </summary>
    [JsonProperty] float h_weartear = 1;
    public float weartear
    {
        get { return h_weartear; }
        private set { h_weartear = Mathf.Clamp01(value); }
    }

    /// <summary>
    /// Sets wear-tear from outside and refreshes the material at once.
    /// </summary>
    public void SetWearTearExtern(float val)
    {
        weartear = val;
        UpdateObject();
    }

    private Parenter parenter;
    public Vector3 locpos, locrot;
    public Material[] mats;
    private Item itm;
    private MeshRenderer rend;
    private Collider[] collds;
    private bool[] triggerStates;
    private Rigidbody rigid;
    private ItemHighlight highlighter;
    private FixedJoint fixedjoint;
    private GlobalLoader loader;
    private Player pl;
    public bool examineWear = false;

    #region Connections

    /// <summary>
    /// Save code of the parent's Save component, 0 when unattached; OnLoaded does nothing for 0.
    /// </summary>
    [JsonProperty] ushort savedParent = 0; //Дети - родители

    /// <summary>
    /// Parts attached directly to this one; GetUsage averages over them and NotifyWithChilds
    /// recurses through them.
    /// </summary>
    public List<TechnicItem> attachments = new List<TechnicItem>();
    /// <summary>
    /// Listeners told whenever a part attaches or detaches anywhere below this one.
    /// </summary>
    public List<AttachNotifier> notifiers = new List<AttachNotifier>();

    /// <summary>
    /// The parent this part is attached to, null while loose; AttachItem and DetachItem walk this
    /// chain upward.
    /// </summary>
    [HideInInspector] public TechnicItem currentAttachment;
    /// <summary>
    /// Applies the first matching cntPoses entry as the local pose; with no match, the locpos and
    /// locrot set in AttachItem stay.
    /// </summary>
    public void SetConnectPose(int itemid)
    {
        for (int i = 0; i < cntPoses.Length; i++)
        {
            if (cntPoses[i].itemid == itemid)
            {
                ConnectParent cp = cntPoses[i];
                transform.localPosition = cp.locpos;
                transform.localEulerAngles = cp.locrot;
                return;
            }
        }
    }

    /// <summary>
    /// World matrix of the matching pose relative to tch. When nothing matches it returns an
    /// all-zero matrix, which TehnicCollision compares against default to fall back to locpos and
    /// locrot.
    /// </summary>
    public Matrix4x4 GetConnectPose(int itemid, TechnicItem tch)
    {
        for (int i = 0; i < cntPoses.Length; i++)
        {
            if (cntPoses[i].itemid == itemid)
            {
                ConnectParent cp = cntPoses[i];
                Matrix4x4 matrix = Matrix4x4.TRS(tch.transform.TransformPoint(cp.locpos), tch.transform.rotation * Quaternion.Euler(cp.locrot), Vector3.one);
                return matrix;
            }
        }
        return new Matrix4x4();
    }

    /// <summary>
    /// Same lookup as above, but writes the world position and rotation relative to tch.
    /// </summary>
    public void SetConnectPose(int itemid, TechnicItem tch)
    {
        for (int i = 0; i < cntPoses.Length; i++)
        {
            if (cntPoses[i].itemid == itemid)
            {
                ConnectParent cp = cntPoses[i];

                transform.position = tch.transform.TransformPoint(cp.locpos);
                transform.rotation = tch.transform.rotation * Quaternion.Euler(cp.locrot);
                return;
            }
        }
    }
    #endregion

    #region Save
    public Save.Saver saver => m_saver;
    Save.Saver m_saver;

    /// <summary>
    /// Records the parent as the nearest Save on or above it, plus savedArrId. That is -1 if the
    /// parent is the Save's own object; otherwise it is the parent's index among notitem
    /// TechnicItems under the Save, inactive ones included, whose parentcode is 0 or less or equals
    /// the root's code. Example: children A (parentcode 0), B (another part's code) and C
    /// (parentcode 0), with C as parent, count A as 0, skip B and count C as 1, giving savedArrId
    /// 1. OnLoaded must count with the same filter and order.
    /// </summary>
    void OnSave()
    {
        savedParent = 0;
        if (currentAttachment != null)
        {
            Save save = currentAttachment.GetComponentInParent<Save>();
            if (save != null)
            {
                savedParent = save.code;
                int idx = 0;
                TechnicItem[] childs = save.GetComponentsInChildren<TechnicItem>(true);
                TechnicItem root = save.GetComponent<TechnicItem>();

                if (save.transform == currentAttachment.transform)
                {
                    savedArrId = -1;
                }
                else
                {
                    for (int i = 0; i < childs.Length; i++)
                    {
                        if (childs[i].notitem)
                        {
                            if (childs[i].parentcode <= 0 || childs[i].parentcode == root.code)
                            {
                                if (currentAttachment.transform == childs[i].transform)
                                {
                                    savedArrId = idx;
                                    break;
                                }

                                idx++;
                            }
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Index found by OnSave; -1 means the Save object itself is the parent.
    /// </summary>
    [JsonProperty] private int savedArrId;
    /// <summary>
    /// Defers through Utils.LateStart, then finds the Save by savedParent and re-attaches either to
    /// its TechnicItem or to the savedArrId-th child, counted exactly as in OnSave.
    /// </summary>
    void OnLoaded()
    {
        if (savedParent == 0) return;
        Utils.LateStart(3, () =>
        {
            Save save = Sing<SaveManager>.get.GetObjectByIdCode(savedParent);
            TechnicItem ti = save.GetComponent<TechnicItem>();
            if (savedArrId == -1) AttachItem(ti);
            else
            {
                TechnicItem[] childs = save.GetComponentsInChildren<TechnicItem>(true);
                int idx = 0;
                for (int i = 0; i < childs.Length; i++)
                {
                    if (childs[i].notitem)
                    {
                        if (childs[i].parentcode <= 0 || childs[i].parentcode == ti.code)
                        {
                            if (idx == savedArrId)
                            {
                                AttachItem(childs[i]);
                                break;
                            }

                            idx++;
                        }
                    }
                }
            }
        });
    }
    #endregion
    /// <summary>
    /// Hooks the Saver events, then, for loose items, takes id and castDistance from their Item and
    /// adds an ItemHighlight and a Parenter if either is missing. Only colliders driven by this
    /// Rigidbody are collected, so child parts with their own bodies keep their collider settings
    /// on attach.
    /// </summary>
    private void Awake()
    {
        m_saver = new Save.Saver(this);
        m_saver.OnSave += OnSave;
        m_saver.OnLoaded += OnLoaded;

        loader = Sing<GlobalLoader>.get;
        pl = Sing<Player>.get;
        castDistance = 2.2f;
        id = -1;
        if (!notitem)
        {
            itm = GetComponent<Item>();
            id = itm.getId;
            castDistance = itm.castDistance;
            if ((highlighter = GetComponent<ItemHighlight>()) == null) highlighter = gameObject.AddComponent<ItemHighlight>();
            if ((parenter = GetComponent<Parenter>()) == null) parenter = gameObject.AddComponent<Parenter>();
            rend = GetComponentInChildren<MeshRenderer>();
            if (examineWear) highlighter.AddConditionedData(10, cachedCode, x => ReadyToCheckWearTear());
        }
        rigid = GetComponent<Rigidbody>();
        collds = GetComponentsInChildren<Collider>().Where(x => x.attachedRigidbody == rigid).ToArray();
        // Holds each collider's own isTrigger flag while attached so DetachItem can restore it;
        // its indexes parallel collds.
        triggerStates = new bool[collds.Length];
    }
    private void Start()
    {
        // The material follows the stored wear first; then child TechnicItems already placed under
        // this one in the scene attach to it.
        UpdateObject();
        CheckAttachment();
    }

    #region Highlight and interact
    /// <summary>
    /// Prompt shown on inspectable parts through the conditioned highlight added in Awake.
    /// </summary>
    static ItemDescriptor.Code[] cachedCode = new ItemDescriptor.Code[] { new ItemDescriptor.Code(283, nameof(Controls.MouseHit)) };
    #endregion 
    #region Usage

    /// <summary>
    /// Sentence 8794 followed by the truncated usage percent; usage 0.756 gives "75%".
    /// </summary>
    public string RequestDescription()
    {
        return Language.ReadSentence(8794) + " " + ((int)(GetUsage() * 100)).ToString() + "%";
    }

    public bool CanUse() => weartear > 0;
    /// <summary>
    /// Averages this part's wear-tear with its direct attachments only: own 1.0 with children 0.5
    /// and 0.2 gives 1.7 / 3 ≈ 0.57.
    /// </summary>
    public float GetUsage()
    {
        float allval = weartear;
        attachments.Modify(x => allval += x.weartear);
        return allval / (1 + attachments.Count);
    }

    /// <summary>
    /// Fails only when already worn out; otherwise subtracts coeff, clamped at 0, so a call at 0.05
    /// with 0.2 still succeeds and ends at 0.
    /// </summary>
    public bool UseOnce(float coeff)
    {
        if (weartear <= 0) return false;
        weartear -= coeff;
        UpdateObject();
        return true;
    }

    /// <summary>
    /// Maps wear-tear w to mats index floor(clamp01(w - 0.01) / (1 / n)). With 4 mats, w 1 gives
    /// 0.99 / 0.25 = 3.96 → 3, w 0.5 gives 1 and w 0 gives 0; the 0.01 offset keeps w 1 from
    /// indexing past the end. The | operator evaluates both sides, so mats must be non-null even on
    /// notitem parts.
    /// </summary>
    void UpdateObject()
    {
        if (notitem | mats.Length == 0) return;
        int wearIdx = Mathf.FloorToInt(Mathf.Clamp01(weartear - 0.01f) / (1f / mats.Length));
        if (matIndex <= 0)
            rend.sharedMaterial = mats[wearIdx];
        else
        {
            Material[] shared = rend.sharedMaterials;
            shared[matIndex] = mats[wearIdx];
            rend.sharedMaterials = shared;
        }
    }

    /// <summary>
    /// Offers this object as parent to every active TechnicItem beneath it; AttachItem rejects
    /// those whose parentcode differs.
    /// </summary>
    public void CheckAttachment()
    {
        TechnicItem[] childs = GetComponentsInChildren<TechnicItem>();
        childs.Modify(x =>
        {
            if (x == this) return;
            x.AttachItem(this);
        });
    }

    /// <summary>
    /// Notitem parts always pass; others pass only if the attacher has no attachment with this code
    /// yet, which includes this part itself when it is already attached.
    /// </summary>
    public bool CanAttach(TechnicItem attacher)
    {
        return notitem || attacher.attachments.Find(x => x.code == code) == null;
    }

    /// <summary>
    /// The list entry is refreshed before the transform moves, the Item is destroyed so the part
    /// stops acting as a loose pickup, and ancestors are notified last so listeners see the
    /// finished attachment.
    /// </summary>
    public void AttachItem(TechnicItem attacher)
    {
        if (!CanAttach(attacher)) return;
        if (attacher.code != parentcode) return;
        currentAttachment = attacher;
        // Remove before Add keeps a notitem part, which may attach again, from being listed twice.
        currentAttachment.attachments.Remove(this);
        currentAttachment.attachments.Add(this);
        TechnicItem temp;
        if (!notitem)
        {
            parenter.SetParent(attacher.transform);
            transform.localPosition = locpos;
            transform.localEulerAngles = locrot;
            if (usedTag != Tags.handput)
            {
                highlighter.manualtags = new string[] { usedTag };
                gameObject.tag = usedTag;
            }
            // Attached parts switch to the tool prompt and cursor for usedTag.
            highlighter.SetData(itm.castDistance, techDescrs[usedTag].code, techDescrs[usedTag].cursor, null);
            if (itm != null) Destroy(itm);
            itm = null;
            // Overrides locpos and locrot with a per-parent pose when the parent has a positive
            // id.
            if (currentAttachment.id > 0) SetConnectPose(currentAttachment.id);

            if (isfixed)
            {
                if (fixedjoint == null)
                {
                    fixedjoint = gameObject.AddComponent<FixedJoint>();
                    fixedjoint.enableCollision = false;
                    fixedjoint.connectedBody = attacher.rigid;
                }
            }
            else
            {
                // Non-fixed parts ride along kinematically with trigger colliders only; the
                // original trigger flags go to triggerStates.
                rigid.isKinematic = true;
                for (int i = 0; i < collds.Length; i++)
                {
                    triggerStates[i] = collds[i].isTrigger;
                    collds[i].isTrigger = true;
                }
            }
        }

        // Walks from the direct parent up to the root so every ancestor's notifiers hear about
        // this part and its subtree.
        temp = currentAttachment;
        while (temp != null)
        {
            NotifyWithChilds(true, temp);
            temp = temp.currentAttachment;
        }
    }

    /// <summary>
    /// Tells tempParent's notifiers about this part, then recurses so each descendant is reported
    /// to the same ancestor. Example: when B, holding C, attaches to A, A's notifiers hear B and
    /// then C.
    /// </summary>
    void NotifyWithChilds(bool attached, TechnicItem tempParent)
    {
        tempParent.notifiers.Modify(x => x.NotifyAttach(attached, this));
        attachments.Modify(x => x.NotifyWithChilds(attached, tempParent));
    }

    /// <summary>
    /// Reverses AttachItem in order: joint or kinematic state, a fresh Item copied from id, the
    /// interact tag, the parent's list, ancestor notifications, then the transform parent. Parts
    /// attached to this one stay with it.
    /// </summary>
    public void DetachItem()
    {
        if (currentAttachment == null) return;
        TechnicItem temp;
        if (isfixed)
        {
            if (fixedjoint != null)
            {
                Destroy(fixedjoint);
                fixedjoint = null;
            }
        }
        else if (!notitem)
        {
            rigid.isKinematic = false;
            for (int i = 0; i < collds.Length; i++)
            {
                collds[i].isTrigger = triggerStates[i];
            }
        }

        if (!notitem)
        {
            if ((itm = GetComponent<Item>()) == null) itm = gameObject.AddComponent<Item>();
            itm.Copy(id);
        }
        if (!notitem && usedTag != Tags.handput)
        {
            highlighter.manualtags = new string[] { Tags.interact };
            gameObject.tag = Tags.interact;
        }
        currentAttachment.attachments.Remove(this);
        temp = currentAttachment;
        while (temp != null)
        {
            NotifyWithChilds(false, temp);
            temp = temp.currentAttachment;
        }
        if (!notitem) parenter.ResetParent();
        currentAttachment = null;
    }

    /// <summary>
    /// Wear-tear is stored as a double; LoadSerialized unboxes obj[0] as double before casting, so
    /// a boxed value of any other type throws.
    /// </summary>
    public object[] serializedObjects => new object[1] { (double)weartear };
    public void LoadSerialized(object[] obj)
    {
        weartear = (float)(double)obj[0];
        UpdateObject();
    }
    #endregion
    #region Wear-Tear Checking
    public override void OnRaycast(float dist) { }

    /// <summary>
    /// Inspection is allowed only on loose parts, and only when the player holds nothing or an item
    /// without a CommandReceiver.
    /// </summary>
    bool ReadyToCheckWearTear()
    {
        Item it;
        return currentAttachment == null &&
            ((it = pl.GetCurrentItem()) == null || it.GetComponent<CommandReceiver>() == null);
    }

    /// <summary>
    /// Inspection state: time counts the seconds held up to timer, and prgW marks that the result
    /// is already shown.
    /// </summary>
    bool weartearStarted = false;
    float timer = 1;
    float time = 0;
    bool prgW = false;
    /// <summary>
    /// Fills the bar with time / timer each frame. Once time exceeds timer, it hides the bar and
    /// writes, once, "~" plus 100 minus the rounded estimate percent, so an estimate of 0.3 shows
    /// "~70%". Precision comes from eruditFunc at the player's erudition, floored at 0.02.
    /// </summary>
    private void UpdateWearTearCheck()
    {
        weartearStarted = true;
        if (time > timer)
        {
            if (!prgW)
            {
                Stats stats = Sing<Stats>.get;
                prgW = true;
                loader.wearTearProgressBar.transform.parent.gameObject.SetActive(false);
                loader.wearTearDrawer.transform.parent.gameObject.SetActive(true);
                loader.wearTearDrawer.text = "~" + (100 - Mathf.RoundToInt(Stats.CalculateWearTearWithPrecision(weartear,
                    Mathf.Max(0.02f, loader.eruditFunc.Evaluate(stats.erudition)))
                    * 100)) + "%";
                loader.wearTearPrecision.text = Language.ReadSentence(284) + " (" + Mathf.RoundToInt(stats.erudition * 100) + "%)";
            }
            return;
        }
        loader.wearTearProgressBar.fillAmount = time / timer;
        time += Time.deltaTime;
    }

    /// <summary>
    /// No-op unless a check was started; hides both panels and resets the timer for the next press.
    /// </summary>
    void EndWearTearCheck()
    {
        if (!weartearStarted) return;
        loader.wearTearProgressBar.transform.parent.gameObject.SetActive(false);
        loader.wearTearDrawer.transform.parent.gameObject.SetActive(false);
        time = 0;
        weartearStarted = false;
        prgW = false;
    }

    /// <summary>
    /// A press starts a check, holding continues it, and anything else cancels it; leaving range or
    /// failing ReadyToCheckWearTear also cancels it through EndRaycast.
    /// </summary>
    public override void DuringCast(float dist)
    {
        if (notitem || !examineWear) return;
        base.DuringCast(dist);
        if (dist > highlighter.castDistance || !ReadyToCheckWearTear())
        {
            EndRaycast(0);
            return;
        }
        if (Input.GetKeyDown(Controls.MouseHit))
        {
            loader.wearTearProgressBar.transform.parent.gameObject.SetActive(true);
            UpdateWearTearCheck();
        }
        else if (weartearStarted && Input.GetKey(Controls.MouseHit))
        {
            UpdateWearTearCheck();
        }
        else EndWearTearCheck();
    }

    public override void EndRaycast(float dist)
    {
        base.EndRaycast(dist);
        EndWearTearCheck();
    }

    #endregion

    /// <summary>
    /// Implemented by listeners added to notifiers; attached is true on attach and false on detach.
    /// </summary>
    public interface AttachNotifier
    {
        void NotifyAttach(bool attached, TechnicItem tci);
    }

    /// <summary>
    /// Wraps a part to expose whether it currently has a parent.
    /// </summary>
    public struct EducatorData
    {
        TechnicItem itm;
        public EducatorData(TechnicItem itm)
        {
            this.itm = itm;
        }

        public bool attached => itm.currentAttachment != null;
    }

    /// <summary>
    /// One inspector-set placement: itemid is compared with the parent's id, and locpos and locrot
    /// are relative to the parent.
    /// </summary>
    [System.Serializable]
    struct ConnectParent
    {
        public int itemid;
        public Vector3 locpos, locrot;
    }
}
