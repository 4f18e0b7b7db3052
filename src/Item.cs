/*
 * Turns a physics object into an item the player can pick up. When the player's raycast finds it
 * within castDistance and RequestTake grants a take, a coroutine flies it into the hand holder;
 * TeleportTo later animates it to a put spot. A list of ItemBusy flags gates these actions and
 * locks the ItemHighlight while any flag is held. Freeze and Unfreeze switch the rigidbodies'
 * kinematic and collision state around holding. State changes are broadcast to sibling
 * CommandReceiver components by tag or by key. Awake gathers the rigidbody, colliders, receivers
 * and highlighter that the other methods rely on.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Item : Raycast
{

    public int getId => id;

    [TooltipAttribute("X - 0, Y - 1, Z - 2")]
    public int rotateIndex = 2;

    [SerializeField]
    private int id;

    /// <summary>
    /// True while a take or teleport coroutine runs; TeleportTo, WithDraw, Throw and OnRaycast
    /// refuse to act while it is set.
    /// </summary>
    [HideInInspector]
    public bool started = false;
    /// <summary>
    /// Sibling receivers collected in Awake; the targets of SendCommand and UpdateCommands.
    /// </summary>
    private CommandReceiver[] receivers;
    /// <summary>
    /// Set in Start; OnRaycast ignores hits before then.
    /// </summary>
    private bool inited = false;

    /// <summary>
    /// Tag set swapped in by LockForInteract(true) in place of the item's own manual tags.
    /// </summary>
    private static string[] emptyTag = { "shit" };

    /// <summary>
    /// Product of the mesh bounds' size in unscaled mesh units; a 0.2 x 0.5 x 0.1 box gives 0.01.
    /// </summary>
    [System.NonSerialized]
    public float itemVolume;
    private bool transp = false;

    [SerializeField]
    private bool ignorePlayerCollision = true;

    /// <summary>
    /// When false, Freeze handles only the first rigidbody found from this object down; when true,
    /// every rigidbody in the children.
    /// </summary>
    [SerializeField]
    private bool disableTakeRigid = true;

    /// <summary>
    /// Holds each ItemBusy at most once, because Busy removes an id before adding it.
    /// </summary>
    private List<ItemBusy> busyids = new List<ItemBusy>();
    public float castDistance = 2.2f;
    private Player pl;
    public Vector3 handPos;
    public Vector3 putRot;
    public Vector3 handrot;
    /// <summary>
    /// Cached rotation of handrot used during the take animation; Copy recomputes it.
    /// </summary>
    private Quaternion hdrot;
    private Rigidbody rb;

    [HideInInspector]
    public Collider[] collid;

    [HideInInspector]
    public float yUp;

    [System.NonSerialized]
    public CellLOD clLod;
    /// <summary>
    /// manualtags as they were in Awake, restored by LockForInteract(false).
    /// </summary>
    private string[] startTags;
    private ItemHighlight highlighter;

    public bool transporting
    {
        get { return transp; }
        set
        {
            // Commands go out only on an actual change, so repeated sets with the same value send
            // nothing.
            if (transp != value)
            {
                transp = value;
                SendCommand(transp ? "transport" : "detransport", null, null);
            }
        }
    }

    public void UpdateBounds()
    {
        Bounds b;
        var mf = GetComponentInChildren<MeshFilter>();
        // Prefers a MeshFilter in the children and falls back to a SkinnedMeshRenderer; the item
        // is expected to have one of the two.
        if (mf != null)
            b = mf.sharedMesh.bounds;
        else
            b = GetComponentInChildren<SkinnedMeshRenderer>().sharedMesh.bounds;
        var size = b.size;
        itemVolume = size.x * size.y * size.z;

        // Rotates the bounds' extents and centre by putRot and applies the local scale. yUp is the
        // difference of their y parts; for extents (0.1, 0.2, 0.1), centre (0, 0.2, 0), zero
        // putRot and unit scale, it is 0.2 - 0.2 = 0.
        var uprot = Vector3.Scale(Quaternion.Euler(putRot) * b.extents, transform.localScale);
        var downrot = Vector3.Scale(Quaternion.Euler(putRot) * b.center, transform.localScale);
        yUp = uprot.y - downrot.y;
    }

    /// <summary>
    /// Lock or mast interact with empti tags
    /// </summary>
    /// <param name="state"></param>
    public void LockForInteract(bool state)
    {
        var strs = state ? emptyTag : startTags;
        // The highlighter receives the same array, so both components carry the same tags.
        manualtags = strs;
        highlighter.manualtags = manualtags;
    }

    private void Awake()
    {
        // Guarantees that every item has a Save component.
        if (gameObject.GetComponent<Club.Saves.Save>() == null)
            gameObject.AddComponent<Club.Saves.Save>();
        clLod = GetComponent<CellLOD>();
        startTags = manualtags;
        gameObject.layer = CachedLayers.hand;
        pl = Sing<Player>.get;
        rb = GetComponent<Rigidbody>();
        // Limits how fast physics pushes the item out of overlapping colliders.
        rb.maxDepenetrationVelocity = 0.7f;
        // Only solid colliders driven by this rigidbody are kept; triggers and children with their
        // own rigidbody are left out.
        collid = GetComponentsInChildren<Collider>().Where(x => !x.isTrigger && x.attachedRigidbody == rb).ToArray();
        receivers = GetComponents<CommandReceiver>();
        Utils.Modify(receivers, x => x.rootBusier = Sing<Player>.get);

        hdrot = Quaternion.Euler(handrot);

        UpdateBounds();

        // Reuses an existing highlighter or adds one; SetData runs the highlighter's own setup
        // first, so it works even on a freshly added component.
        if ((highlighter = GetComponent<ItemHighlight>()) == null)
            highlighter = gameObject.AddComponent<ItemHighlight>();
        highlighter.SetData(castDistance, new ItemDescriptor.Code[] { new ItemDescriptor.Code(8790, "Interact") },
            CursorType.Take, manualtags);
    }

    private void Start()
    {
        inited = true;
        if (ignorePlayerCollision)
        {
            var plcol = Sing<Player>.get.controller;
            // Applied in Start, after Awake has gathered collid, and only to those solid
            // colliders.
            for (int i = 0; i < collid.Length; i++)
            {
                Physics.IgnoreCollision(collid[i], plcol);
            }
        }
    }

    /// <summary>
    /// Copy data from other item by instance Id
    /// </summary>
    /// <param name="id"></param>
    public void Copy(int id)
    {
        // Looks up the source item by id through GlobalLoader, then copies its settings.
        Copy(Sing<GlobalLoader>.get.GetItem(id));
    }

    /// <summary>
    /// If item has other positn (on table for example), you need reset position 
    /// </summary>
    public void ResetPosition()
    {
        // Local values are relative to the parent, that is, to the hand holder while the item is
        // carried.
        transform.localPosition = handPos;
        transform.localEulerAngles = handrot;
    }

    /// <summary>
    /// Copy all data from other item
    /// </summary>
    /// <param name="ttr"></param>
    public void Copy(Item ttr)
    {
        // Copies configuration only, not busy flags, freeze state or parent. manualtags becomes
        // the same array as the source's, and startTags is unchanged.
        id = ttr.id;
        rotateIndex = ttr.rotateIndex;
        handrot = ttr.handrot;
        hdrot = Quaternion.Euler(handrot);
        handPos = ttr.handPos;
        putRot = ttr.putRot;
        castDistance = ttr.castDistance;
        manualtags = ttr.manualtags;
    }

    /// <summary>
    /// Teleport object to position with time
    /// </summary>
    /// <param name="pos"></param>
    /// <param name="rot"></param>
    /// <param name="time"></param>
    /// <returns></returns>
    public bool TeleportTo(Vector3 pos, Quaternion rot, float time)
    {
        // The start pose is captured at call time, and the animation lerps from it.
        var startpos = transform.position;
        var strot = transform.rotation;
        IEnumerator corut()
        {
            // The Put flag locks the highlighter for the whole flight.
            Busy(ItemBusy.Put);
            started = true;
            var timer = 0f;
            pl.PlaySound(Utils.random(MySounds.PutItemDelayed, MySounds.PutItemDelayed2), 0.2f);
            while (timer < time)
            {
                timer += Time.deltaTime;
                // Eased by the player's hidecurve over timer / time; the last step can overshoot
                // time, so the exact pose is set after the loop. A time of 0 or less skips the
                // loop and snaps.
                transform.position = Vector3.Lerp(startpos, pos, pl.hidecurve.Evaluate(timer / time));
                transform.rotation = Quaternion.Lerp(strot, rot, pl.hidecurve.Evaluate(timer / time));
                yield return null;
            }
            Free(ItemBusy.Put);
            transform.position = pos;
            transform.rotation = rot;
            // Physics is restored only after the final pose is in place, then receivers get
            // "unattach" with true as argument.
            Unfreeze();
            SendCommand("unattach", this, true);
            transporting = false;
            started = false;
        }
        // Rejects a second teleport or take while one is running; the caller sees false.
        if (started) return false;
        StartCoroutine(corut());
        return true;
    }

    /// <summary>
    /// Check item on busy
    /// </summary>
    public bool busy => busyids.Count > 0;

    /// <summary>
    /// "Busy" item for deactivate action
    /// </summary>
    /// <param name="id"></param>
    public void Busy(ItemBusy id)
    {
        // Removing first keeps a single entry per id; the highlighter stays locked until Free
        // empties the list.
        busyids.Remove(id);
        busyids.Add(id);
        highlighter.Lock(true);
    }

    /// <summary>
    /// Free item from "Busy" state
    /// </summary>
    /// <param name="id"></param>
    public void Free(ItemBusy id)
    {
        busyids.Remove(id);
        // Unlocks only when no flag remains; after Busy(Take), Busy(Put), Free(Take), the item
        // stays locked.
        if (busyids.Count == 0)
            highlighter.Lock(false);
    }

    /// <summary>
    /// Check item, contains all (or some of) states in "Busy"?
    /// </summary>
    public bool IsBusy(params ItemBusy[] busies)
    {
        // True if any listed id is held; with no arguments it is false.
        var b = false;
        Utils.Modify(busies, x => b |= busyids.Contains(x));
        return b;
    }

    /// <summary>
    /// Check item, does not contains all (or some of) states in "Busy"?
    /// </summary>
    public bool IsBusyInverse(params ItemBusy[] busies)
    {
        // Counts held ids that are not in the list. With held {Inventory, Take} and argument
        // Inventory, 2 - 1 = 1 gives true. With only Inventory held, it gives false.
        var ct = busyids.Count;
        Utils.Modify(busies, x => ct -= busyids.Contains(x) ? 1 : 0);
        return ct > 0;
    }

    /// <summary>
    /// Attach item to other transform (and freeze item) (disable like attaching)
    /// </summary>
    /// <param name="t"></param>
    public void Attach(Transform t)
    {
        // Marks AttachBasket, sends "transport", reparents and freezes, in that order.
        Busy(ItemBusy.AttachBasket);
        transporting = true;
        transform.parent = t;
        Freeze();
    }

    /// <summary>
    /// Unattach item to other transform (and unfreeze item) (disable like attaching)
    /// </summary>
    /// <param name="t"></param>
    public bool UnAttach(Transform t)
    {
        // AttachBasket is freed even when t is not the parent, in which case nothing else changes
        // and false is returned.
        Free(ItemBusy.AttachBasket);
        if (transform.parent != t)
            return false;
        transporting = false;
        transform.parent = null;
        Unfreeze();
        return true;
    }

    /// <summary>
    /// Guards against a second Freeze overwriting the saved kinematic states with the frozen ones.
    /// </summary>
    private bool freezed = false;

    // freeze data
    private (Rigidbody r, bool state)[] freezeData;

    /// <summary>
    /// Freeze item (using not interpolate for Copy)
    /// </summary>
    public void Freeze()
    {
        if (freezed) return;
        freezed = true;
        if (!disableTakeRigid)
        {
            var r = GetComponentInChildren<Rigidbody>();
            // Searches this object first, then its children, so only the first rigidbody found is
            // frozen.
            freezeData = new[] { (GetComponentInChildren<Rigidbody>(), r.isKinematic) };
            for (int i = 0; i < freezeData.Length; i++)
            {
                freezeData[i].r.isKinematic = true;
                freezeData[i].r.detectCollisions = false;
            }
        }
        else
        {
            // Records every rigidbody in the hierarchy with its current kinematic flag.
            freezeData = GetComponentsInChildren<Rigidbody>().Select(x => (x, x.isKinematic)).ToArray();
            for (int i = 0; i < freezeData.Length; i++)
            {
                freezeData[i].r.isKinematic = true;
                freezeData[i].r.detectCollisions = false;
            }
        }
    }

    /// <summary>
    /// Unfreeze item 
    /// </summary>
    public void Unfreeze()
    {
        if (!freezed) return;
        freezed = false;
        if (!disableTakeRigid)
        {
            for (int i = 0; i < freezeData.Length; i++)
            {
                // Restores each saved kinematic flag; collisions are switched back on in every
                // case.
                freezeData[i].r.isKinematic = freezeData[i].state;
                freezeData[i].r.detectCollisions = true;
            }
        }
        else
        {
            for (int i = 0; i < freezeData.Length; i++)
            {
                freezeData[i].r.isKinematic = freezeData[i].state;
                freezeData[i].r.detectCollisions = true;
            }
        }
    }

    /// <summary>
    /// Can be use like take item in hand or in inventory
    /// </summary>
    /// <returns></returns>
    public bool AllowTakeNewItem()
    {
        // False while any of the four listed flags is held; other flags do not block a new take.
        return !IsBusy(ItemBusy.Animate, ItemBusy.Put, ItemBusy.Take, ItemBusy.MoveLock);
    }

    /// <summary>
    /// Take item from hand
    /// </summary>
    /// <param name="callback"></param>
    /// <returns></returns>
    public bool WithDraw(System.Action<Item> callback)
    {
        // Refuses while a coroutine runs or while any flag other than Inventory is held.
        if (started || IsBusyInverse(ItemBusy.Inventory)) return false;
        Unfreeze();
        SendCommand("unattach", this, null);
        transporting = false;
        callback.Invoke(this);
        return true;
    }

    /// <summary>
    /// Throw current item from hand
    /// </summary>
    /// <param name="stpos"></param>
    /// <param name="direction"></param>
    /// <param name="callback"></param>
    public void Throw(Vector3 stpos, Vector3 direction, System.Action<Item> callback)
    {
        if (started || IsBusyInverse(ItemBusy.Inventory)) return;
        Sing<Player>.get.PlaySound(MySounds.ThrowItem, 0.1f);
        Unfreeze();
        SendCommand("unattach", this, null);
        transporting = false;
        // An impulse of direction * mass * 3 changes velocity by direction * 3, so a unit
        // direction gives 3 m/s whatever the mass.
        rb.AddForce(direction * rb.mass * 3, ForceMode.Impulse);
        callback.Invoke(this);
    }

    /// <summary>
    /// Check current item started or not
    /// </summary>
    /// <returns></returns>
    public bool isLocked()
    {
        return started;
    }

    /// <summary>
    /// Update current commands (non frame)
    /// </summary>
    public void UpdateCommands()
    {
        // Forwards an update call to each receiver, outside the frame loop.
        if (receivers == null || receivers.Length == 0) return;
        for (int i = 0; i < receivers.Length; i++)
        {
            receivers[i].OnUpdate();
        }
    }

    /// <summary>
    /// Send to command by tag
    /// </summary>
    /// <param name="tag"></param>
    /// <param name="source"></param>
    /// <param name="arg"></param>
    public void SendCommand(string tag, System.Object source, System.Object arg)
    {
        if (receivers == null || receivers.Length == 0) return;
        for (int i = 0; i < receivers.Length; i++)
        {
            // Only receivers whose rTag contains this tag are called.
            if (receivers[i].rTag.Contains(tag))
                receivers[i].OnReceiveCommand(tag, source, arg);
        }
    }

    /// <summary>
    /// Send to command by keyCode
    /// </summary>
    /// <param name="tag"></param>
    /// <param name="source"></param>
    /// <param name="arg"></param>
    public void SendCommand(KeyCode code, System.Object source, System.Object arg)
    {
        if (receivers == null || receivers.Length == 0) return;
        for (int i = 0; i < receivers.Length; i++)
        {
            // Only receivers listing this key in kcodes are called.
            if (receivers[i].kcodes.Contains(code))
                receivers[i].OnReceiveCommand(code, source, arg);
        }
    }

    /// <summary>
    /// One-shot flag: the next take skips the flight animation, and Taking clears it afterward.
    /// </summary>
    private bool fastTake = false;

    /// <summary>
    /// Decrease time if take item
    /// </summary>
    public void FastTake()
    {
        fastTake = true;
    }

    private IEnumerator Taking(float time, Vector3 startpos, Quaternion startrot, System.Action<Item> callback)
    {
        // Order matters: the Take flag locks the highlighter, receivers get "attach" and then
        // "transport", the player records this take, and only then is physics frozen.
        Busy(ItemBusy.Take);
        Sing<Player>.get.PlaySound(Utils.random(MySounds.TakeItem), 0.3f);
        SendCommand("attach", this, null);
        transporting = true;
        var timer = 0f;
        pl.LockTake(this);
        started = true;
        Freeze();
        if (!fastTake)
        {
            // Waits one frame before moving.
            yield return null;
            while (timer < time)
            {
                timer += Time.deltaTime;
                // takeCurve2 maps elapsed time to horizontal progress. takeCurve then maps that
                // progress to height and rotation, so the item can rise and fall on its own curve.
                // The destination is recomputed every frame so it follows the moving holder.
                var deltat = pl.takeCurve2.Evaluate(timer / time);
                var evY = pl.takeCurve.Evaluate(deltat);
                transform.rotation = Quaternion.Lerp(startrot, pl.itemholder.transform.rotation * hdrot, evY);

                var destpos = pl.itemholder.transform.TransformPoint(handPos);
                var pos = Vector3.Lerp(startpos, destpos, deltat);
                pos.y = Mathf.Lerp(startpos.y, destpos.y, evY);
                transform.position = pos;
                yield return null;
            }
        }
        // The flag is cleared on both paths, so it affects only this one take.
        fastTake = false;
        Free(ItemBusy.Take);
        pl.UnlockTake(this);
        // The callback runs before started is cleared, so it still sees the item as mid-take.
        callback.Invoke(this);
        started = false;
    }

    /// <summary>
    /// Clears the take and put state so an item disabled mid-animation is not left blocked;
    /// AttachBasket is not touched.
    /// </summary>
    private void OnDisable()
    {
        started = false;
        Free(ItemBusy.Take);
        Free(ItemBusy.Put);
        pl.UnlockTake(this);
    }

    public override void OnRaycast(float dist)
    {
        // Ignores hits before Start, beyond castDistance, or while any busy flag is held.
        if (!inited || dist > castDistance || busy) return;
        // The single & evaluates RequestTake even when started is true; a granted take flies the
        // item in over 0.4 s.
        if (!started & pl.RequestTake(out var callback))
            StartCoroutine(Taking(0.4f, transform.position, transform.rotation, callback));
    }
}
