/*
 * A socket collider under a TechnicItem where a matching part can be placed by hand. Awake makes
 * it a trigger and takes its parent's code. Only handed sockets react to raycasts. While the
 * player looks within 2.2 units holding a part with the socket's code, whose parentcode equals the
 * parent's code, the socket shows a prompt and draws a preview of the part at its attach pose,
 * then attaches the part on a mouse press.
 */
using UnityEngine;

public class TehnicCollision : Raycast
{
    public int code;
    [HideInInspector]
    public int parentcode;
    public bool handed = false;
    public TechnicItem mainitem;
    private Item lastItem = null;
    Player pl;
    Mesh drawmesh;
    GlobalLoader loader;
    ItemDescriptor desc;
    ItemDescriptor.Code[] dcodes1, dcodes2;
    const float maxdistance = 2.2f;

    System.Action[] stateActs;

    private void Awake()
    {
        stateActs = new System.Action[] { EndTakeCast, EndPutCast };
        pl = Sing<Player>.get;
        loader = Sing<GlobalLoader>.get;
        GetComponent<Collider>().isTrigger = true;
        gameObject.layer = LayerMask.NameToLayer("piece");
        // GetComponentInParent also checks this object, so a TechnicItem here or above is
        // required.
        parentcode = (mainitem = GetComponentInParent<TechnicItem>()).code;
        // Handed sockets move to the Default layer and get their own prompt, hidden until a valid
        // part is aimed at.
        if (handed)
        {
            gameObject.layer = LayerMask.NameToLayer("Default");
            desc = gameObject.AddComponent<ItemDescriptor>();
            dcodes1 = new ItemDescriptor.Code[]
            {
                    new ItemDescriptor.Code(182, nameof(Controls.MouseHit))
            };
            dcodes2 = new ItemDescriptor.Code[]
            {
                    new ItemDescriptor.Code(183, nameof(Controls.MouseHit))
            };
            desc.UpdateData(dcodes1, CursorType.Take);
            desc.Hide();
        }

    }

    public bool IsValid(int cd) => code == cd;

    public override void OnRaycast(float dist)
    {
        return;
    }

    public override void DuringCast(float dist)
    {
        if (!handed) return;
        base.DuringCast(dist);
        Item itm;
        TechnicItem tch;
        // Repeats the checks AttachItem applies, so the preview appears only for a part that would
        // actually attach.
        if (dist > maxdistance || ((itm = pl.GetCurrentItem()) == null) ||
            (tch = itm.GetComponent<TechnicItem>()) == null || !(tch.parentcode == mainitem.code && tch.code == code) || !tch.CanAttach(mainitem))
        {
            EndRaycast(dist);
            return;
        }

        desc.Show();

        // The mesh is fetched again only when the held item changes.
        if (drawmesh == null || itm != lastItem) drawmesh = itm.GetComponent<MeshFilter>().sharedMesh;
        Matrix4x4 matrix = tch.GetConnectPose(mainitem.id, mainitem);
        // Without a per-parent pose, the preview uses the part's locpos and locrot under the
        // parent, the same pose AttachItem sets.
        if (matrix == default(Matrix4x4)) matrix = mainitem.transform.localToWorldMatrix * Matrix4x4.TRS(tch.locpos, Quaternion.Euler(tch.locrot), tch.transform.localScale);
        Graphics.DrawMesh(drawmesh, matrix, loader.techHandMat, 0);
        if (Input.GetKeyDown(Controls.MouseHit))
        {
            // Attaches only if the item could be taken out of the player's hand.
            if (pl.WithdrawItem(out itm))
            {
                tch.AttachItem(mainitem);
                pl.PlaySound(Res<AudioClip>.Load("Sounds/putDetail"), 0.2f);
            }
        }

        lastItem = itm;
    }

    void EndPutCast() { }
    void EndTakeCast() { }

    public override void EndRaycast(float dist)
    {
        if (!handed) return;
        base.EndRaycast(dist);
        desc.Hide();
    }
}
