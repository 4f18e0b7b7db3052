/*
 * Abstract base for buyable parts. It fetches the TechnicItem and the Ibay singleton lazily, so
 * deliveryPrice and Durability work even before Awake. The price uses the bounds of the first
 * child MeshRenderer, and durability is the item's wear. UseOnce grants an achievement once per
 * instance when wear drops to 0.012 or below.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Debug = UnityEngine.Debug;

public abstract class PCPart : IbaySold
{
    public int watt;
    protected TechnicItem tech;
    Ibay ibay;
    bool inited = false;
    protected virtual void Awake()
    {
        InitIbay();
    }
    protected float workHours = 10;
    /// <summary>
    /// workHours is truncated to int; for 10 hours, 36000 / 87.5 ≈ 411.43, which gives a per-hour
    /// wear of about 0.00243.
    /// </summary>
    public float perHourWear => 1 / ((int)workHours * 60 * 60 / 87.5f); 
    bool achieve = false;
    public void UseOnce(float consumeWearTear)
    {
        tech.UseOnce(consumeWearTear);
        if (!achieve && tech.weartear <= 0.012f)
        {
            GlobalLoader.SetAchievement("gpu");
            achieve = true;
        }
    }
    public virtual void PartUpdate()
    {
    }
    private void InitIbay()
    {
        if (inited) return;
        inited = true;
        tech = GetComponent<TechnicItem>();
        ibay = Sing<Ibay>.get;
    }
    public override int deliveryPrice()
    {
        InitIbay();
        return ibay.CalculateDeliveryPrice(GetComponentInChildren<MeshRenderer>().bounds.size);
    }
    public override float Durability()
    {
        InitIbay();
        return tech.weartear;
    }
}
