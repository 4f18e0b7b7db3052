/*
 * Base behaviour for furniture or devices that can be placed into a club. Start caches its
 * collider, rigidbody, Item and optional NavMeshObstacle. Tagged commands then make it join or
 * leave whichever MyClub's bounds contain its collider. Placing and taking register it with that
 * club or unregister it, call the OnPlace/OnTake hooks for subclasses, and refresh the table
 * label. Activate and Deactivate lock the item for interaction and switch its rigidbody to
 * kinematic or back. When hideOnActivate is set, they also hide or show its renderers.
 */
using UnityEngine;
using Club.Saves;
using System;
using UnityEngine.AI;

public class ClubEquipment : CommandReceiver
{
    protected MyClub attachedClub;
    NavMeshObstacle obstacle;
    [NonSerialized]
    public Collider collid;


    Rigidbody rb;
    Item itm;
    [SerializeField]
    bool hideOnActivate = false;

    /// <summary>
    /// Placement is tracked only through attachedClub, so an item dropped outside every club counts
    /// as not placed.
    /// </summary>
    public bool placed => attachedClub != null;

    public float rating = 0.1f;

    public Component[] hidecomps { get; private set; }


    protected virtual void OnPlace()
    {

    }

    /// <summary>
    /// Called by users such as Sitter while the item is occupied. Start must have run first, since
    /// rb and itm are read without null checks.
    /// </summary>
    public void Activate()
    {
        if (hideOnActivate)
        {
            if (itm.clLod != null) itm.clLod.enabled = false;
            GetComponent<MeshRenderer>().enabled = false;
        }
        rb.isKinematic = true;
        itm.LockForInteract(true);


    }

    public void Deactivate()
    {
        if (hideOnActivate)
        {
            if (itm.clLod != null) itm.clLod.enabled = true;
            GetComponent<MeshRenderer>().enabled = true;
        }
        rb.isKinematic = false;
        itm.LockForInteract(false);

    }

    public void Place()
    {
        if (obstacle != null) obstacle.enabled = true;
        // GetClub returns null when no registered club's bounds contain this collider. In that
        // case the method stops after enabling the obstacle, and the item stays unplaced.
        attachedClub = MyClub.GetClub(collid.bounds);
        if (attachedClub == null) return;
        attachedClub.AddObject(this);
        OnPlace();
        Sing<DataShower>.get.GetLabel<TableDescriptor>().UpdateLabel();
    }

    protected virtual void OnTake()
    {

    }

    public void Take()
    {
        // The obstacle is disabled before the club check, so picking up an item stops it carving
        // the navmesh even if it was never in a club.
        if (obstacle != null) obstacle.enabled = false;
        if (attachedClub == null) return;
        // OnTake and RemoveObject run before attachedClub is cleared, so subclass hooks can still
        // reach the club.
        OnTake();
        attachedClub.RemoveObject(this);
        attachedClub = null;
        Sing<DataShower>.get.GetLabel<TableDescriptor>().UpdateLabel();
    }

    public override KeyCode[] kcodes => new KeyCode[] { };

    public override string[] rTag => new string[] { "unattach", "attach", "transport" };

    protected virtual void OnStart()
    {

    }


    void Start()
    {
        collid = GetComponent<Collider>();
        rb = GetComponentInChildren<Rigidbody>();
        itm = GetComponent<Item>();
        hidecomps = new Component[] { GetComponent<Renderer>() };
        obstacle = GetComponent<NavMeshObstacle>();

        OnStart();
    }

    public override void OnReceiveCommand(string tag, object source, object arg)
    {
        switch (tag)
        {
            case "unattach":
                // A null argument ends the drop without placing, so the item stays unattached.
                if (arg == null) return;
                Place();
                break;
            case "attach":
                Take();
                break;
            // Transport is handled like attach: the item leaves its club.
            case "transport":
                Take();
                break;
        }
    }
    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {

    }
}
