/*
 * Represents one item sitting in the shop box as a clickable preview. Shop.ToBox calls Init to
 * link the Item prefab, the source Shopitem, the renderer and the price at that moment. A raycast
 * removes the preview through the shop and shows the shelf item again.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ToBoxItem : Raycast
{
    public float castDistance = 2.2f;
    bool inited = false;

    public int price;
    public Item id;

    ItemHighlight highlighter;
    LODItem lditem;

    public MeshRenderer rend;

    public void Init(Item id, Shopitem src, MeshRenderer rr, Shop shp)
    {
        this.id = id;
        source = src;
        rend = rr;
        // The price is copied here, so later changes on the source do not affect the total.
        price = src.price;
        this.shp = shp;
    }
    Shop shp;
    Shopitem source;

    void Start()
    {
        inited = true;

        lditem = gameObject.AddComponent<LODItem>();
        lditem.beh = GetComponentsInChildren<MeshRenderer>();

        highlighter = gameObject.AddComponent<ItemHighlight>();
        highlighter.SetData(castDistance, new ItemDescriptor.Code[] { new ItemDescriptor.Code(8792, "Interact") }, CursorType.Take, manualtags);
    }
    public void UnRip()
    {
        source.UnRip();
    }

    /// <summary>
    /// Unlike Shopitem, the distance is not checked; the shop removes and destroys this object
    /// before the source is restored.
    /// </summary>
    public override void OnRaycast(float dist)
    {
        if (!inited)
            return;
        shp.RemoveBoxItem(this);
        UnRip();
    }

}
