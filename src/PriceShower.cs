/*
 * Raycast target that asks the shared GlobalLoader to show its price while a cast hits it within
 * the allowed distance, and to hide the price when the cast ends or goes too far. The showed flag
 * limits show and hide to one call each per hover.
 */
using UnityEngine;

public class PriceShower : Raycast
{
    float distance = 2.2f;

    bool showed = false;
    private GlobalLoader loader;
    public PriceShower()
    {
    }

    int id;
    void Start()
    {
        loader = Sing<GlobalLoader>.get;
        id = s++;
    }

    int price;
    public void Init(int price, float castDistance)
    {
        distance = castDistance;
        this.price = price;
    }

    public override void OnRaycast(float dist)
    {
        
    }

    public override void DuringCast(float dist)
    {
        if(dist > this.distance)
        {
            EndRaycast(0);
            return;
        }
        if (!showed)
        {
            loader.ShowPriceShower(price, true, id);
        }
        showed = true;
    }

    public override void EndRaycast(float dist)
    {
        base.EndRaycast(dist);
        if (showed)
        {
            loader.ShowPriceShower(price, false, id);
        }
        showed = false;
    }

    static int s = 0;
}
