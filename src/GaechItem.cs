using UnityEngine;

/// <summary>
/// A fitting tool in the hand (wrench or screwdriver, after usedTag). It works on the part it is
/// aimed at whose usedTag is the tool's: a click unscrews an attached part, or screws a loose one
/// into the free slot it lies in.
/// </summary>
public class GaechItem : CommandReceiver
{
    public string usedTag = Tags.gaech;
    public float castDistance = 2.2f;

    /// <summary>
    /// The part the tool is aimed at, or null; updated every frame the tool is held.
    /// </summary>
    public TechnicItem attachedItem { get; private set; }

    private static string[] empty = new string[0];
    private Player pl;

    public struct EducatorData
    {
        GaechItem tool;
        public EducatorData(GaechItem tool)
        {
            this.tool = tool;
        }

        public TechnicItem attachedItem => tool.attachedItem;
    }

    private void Start()
    {
        pl = Sing<Player>.get;
    }

    public override KeyCode[] kcodes => new KeyCode[] { Controls.MouseHit };

    public override string[] rTag => empty;

    public override void OnReceiveCommand(string tag, object source, object arg)
    {
    }

    public override void OnUpdate()
    {
        TechnicItem tch = null;
        if (pl.PushCast(out RaycastHit hit, castDistance))
            tch = hit.transform.GetComponent<TechnicItem>();
        attachedItem = tch != null && tch.usedTag == usedTag && tch.parentcode > 0 ? tch : null;
    }

    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {
        TechnicItem tch = attachedItem;
        if (rootBusier.busier.busy || tch == null)
            return;
        if (tch.currentAttachment != null)
            tch.DetachItem();
        else
        {
            TehnicCollision slot = FindSlot(tch);
            if (slot == null) return;
            tch.AttachItem(slot.mainitem);
        }
        pl.PlaySound(Res<AudioClip>.Load("Sounds/putDetail"), 0.2f);
    }

    /// <summary>
    /// A slot trigger touching the part, made for its code on a parent of its parentcode, and free.
    /// </summary>
    private static TehnicCollision FindSlot(TechnicItem tch)
    {
        Bounds b = tch.GetComponentInChildren<Collider>().bounds;
        foreach (var coll in Physics.OverlapBox(b.center, b.extents, Quaternion.identity, 1 << CachedLayers.piece, QueryTriggerInteraction.Collide))
        {
            var slot = coll.GetComponent<TehnicCollision>();
            if (slot != null && slot.IsValid(tch.code) && slot.parentcode == tch.parentcode && tch.CanAttach(slot.mainitem))
                return slot;
        }
        return null;
    }
}
