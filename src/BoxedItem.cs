using System;
using System.Linq;
using Club.Saves;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// The parcel (item 623). It holds one item as its id and the state of the item's IBoxed parts; a
/// click with the parcel in hand unpacks it, and the item comes out where the parcel was.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class BoxedItem : CommandReceiver, ISaveable
{
    [JsonProperty] int itemId = -1;
    [JsonProperty] object[][] boxed;
    public Collider collid;

    private static string[] empty = new string[0];

    public Save.Saver saver => m_saver;
    Save.Saver m_saver;

    private void Awake()
    {
        m_saver = new Save.Saver(this);
    }

    /// <summary>
    /// -1 while empty.
    /// </summary>
    public int GetItemID() => itemId;

    /// <summary>
    /// Records the item's id and state; destroy removes the item itself, fit scales the parcel so
    /// that the item would fit inside.
    /// </summary>
    public void PackItem(Item item, bool destroy, bool fit)
    {
        itemId = item.getId;
        boxed = item.GetComponentsInChildren<IBoxed>(true).Select(x => x.serializedObjects).ToArray();
        if (fit)
        {
            Bounds b = item.collid[0].bounds;
            foreach (Collider c in item.collid) b.Encapsulate(c.bounds);
            Vector3 need = b.size, have = collid.bounds.size;
            transform.localScale *= Mathf.Max(need.x / have.x, need.y / have.y, need.z / have.z);
        }
        if (destroy) Destroy(item.gameObject);
    }

    /// <summary>
    /// Packs a new item of id; init sets it up before its state is recorded.
    /// </summary>
    public void PackItem(int id, Action<GameObject> init, bool fit)
    {
        Item item = Sing<GlobalLoader>.get.CreateItem(id);
        init(item.gameObject);
        PackItem(item, true, fit);
    }

    /// <summary>
    /// Gives a new instance of the packed item the recorded state.
    /// </summary>
    public void LoadIn(Item inst)
    {
        IBoxed[] parts = inst.GetComponentsInChildren<IBoxed>(true);
        for (int i = 0; i < parts.Length && i < boxed.Length; i++)
            parts[i].LoadSerialized(boxed[i]);
    }

    public override KeyCode[] kcodes => new KeyCode[] { Controls.MouseHit };

    public override string[] rTag => empty;

    public override void OnReceiveCommand(string tag, object source, object arg)
    {
    }

    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {
        if (rootBusier.busier.busy || itemId == -1)
            return;
        GlobalLoader loader = Sing<GlobalLoader>.get;
        Item inst = loader.CreateItem(itemId);
        LoadIn(inst);
        inst.transform.SetPositionAndRotation(transform.position, transform.rotation);
        loader.boxTear.transform.position = transform.position;
        loader.boxTear.Play();
        Sing<Player>.get.DestroyItem(transform);
    }
}
