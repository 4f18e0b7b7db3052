/*
 * Shows a buyable shelf item. On Start it takes its price from an IPricer on pricer when one is
 * set, and adds LOD, highlight and price display components. A raycast within castDistance tries
 * to put the item into the shop's box; on success it plays a sound and hides itself. ToBoxItem
 * later calls UnRip to show it again.
 */
using System.Collections.Generic;
using UnityEngine;

public class Shopitem : Raycast {
    public Shop shp;
    public int price;
    public GameObject pricer;
    public int id;
    public float castDistance = 2.2f;
    ItemHighlight highlighter;
    LODItem lditem;
    PriceShower priceShower;
    [SerializeField]
    Item customPref;

    bool inited = false;

    void Start () {
        if (pricer != null)
            price = (pricer.GetComponent(typeof(IPricer)) as IPricer).shopPrice;
		inited = true;

        lditem = gameObject.AddComponent<LODItem>();
        List<Component> addc = new List<Component>();
        addc.AddRange(GetComponentsInChildren<MeshRenderer>());
        addc.AddRange(GetComponentsInChildren<Collider>());
        LODGroup lg = GetComponent<LODGroup>();
        if (lg != null) addc.Add(lg);
        lditem.beh = addc.ToArray();

        highlighter = gameObject.AddComponent<ItemHighlight>();
        highlighter.SetData(castDistance, new ItemDescriptor.Code[]{ new ItemDescriptor.Code(8791, "Interact") }, CursorType.Take, manualtags);

        priceShower = gameObject.AddComponent<PriceShower>();
        priceShower.Init(price, castDistance);
        
	}

    /// <summary>
    /// Lets the pricer object supply the shop price.
    /// </summary>
    public interface IPricer
    {
        int shopPrice { get; }
    }

    public override void OnRaycast(float dist)
    {
		if (!inited)
			return;
		if (dist > castDistance)
			return;
			
		// customPref is tried first; if it is set but does not fit, the id overload is still
		// tried.
		if((customPref!= null && shp.ToBox(customPref, this)) || (shp.ToBox(id, this)))
        {
            Sing<Player>.get.PlaySound(Utils.random(MySounds.TakeItem), 0.3f);
            Rip();
        }
    }
    public void UnRip()
    {
        GetComponentsInChildren<MeshRenderer>().Modify(x =>
            x.enabled = true);
        GetComponent<Collider>().enabled = true;
    }
    /// <summary>
    /// Hides every child renderer and disables the root collider, so the item can be neither seen
    /// nor clicked.
    /// </summary>
    public void Rip()
    {
        GetComponentsInChildren<MeshRenderer>().Modify(x =>
            x.enabled = false);
        GetComponent<Collider>().enabled = false;
    }

}
