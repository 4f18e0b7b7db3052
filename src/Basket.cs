/*
 * Attaches small nearby items to this basket and releases them again, in response to the "attach"
 * and "unattach" command tags. LockBound first releases whatever was held and then box-casts over
 * the renderer's volume. It records each item it attaches in order, and UnLockBound walks that
 * list to detach them from rootT.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Basket : CommandReceiver
{
    public MeshRenderer rend;
    public Item rootItem;
    public Transform rootT;
    public Transform itemSpawner;
    public Vector2 area;

    List<Item> order = new List<Item>();

    public override KeyCode[] kcodes => new KeyCode[] {
    };
    public override string[] rTag => new string[] { "attach","unattach" };

    /// <summary>
    /// The rotation is zeroed only while the bounds are read and is then restored. This makes the
    /// axis-aligned bounds match the mesh's own extents, and the box cast then uses those extents
    /// with the real rotation.
    /// </summary>
    public void LockBound()
    {
        UnLockBound();
        order.Clear();
        Quaternion rr = rend.transform.rotation;
        rend.transform.eulerAngles = new Vector3(); 
        Bounds bounds = rend.bounds;
        rend.transform.rotation = rr;
        // A zero-distance cast, so only colliders at the box's starting position can be reported.
        var hits = Physics.BoxCastAll(bounds.center, bounds.extents, transform.up, rend.transform.rotation, 0);
        if (hits == null || hits.Length == 0) return;
        for (int i = 0; i < hits.Length; i++)
        {
            var itm = hits[i].transform.GetComponent<Item>();
            // Skips items above the volume limit, other baskets and items marked busy.
            if (itm != null && itm.itemVolume <= 0.027f && itm.GetComponent<Basket>() == null && !itm.busy)
            {
                itm.Attach(rootT);
                order.Add(itm);
            }
        }
    }
    public override void OnReceiveCommand(string tag, object source, object arg)
    {
        switch (tag)
        {
            case "attach":
                LockBound();
                break;

            case "unattach":
                UnLockBound();
                break;
        }
    }
    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {

    }

    /// <summary>
    /// Detaches every recorded item that is still alive; null entries are skipped.
    /// </summary>
    public void UnLockBound()
    {
        order.Modify(x =>
        {
            if(x!= null)
            {
                x.UnAttach(rootT);
            }
        });
    }
}
