/*
 * PC part whose memory sizes PCBlock sums into the installed RAM, while the lowest ramCf among the
 * sticks sets ComputerPower's RAM factor.
 */
using UnityEngine;

public class Ram : PCPart
{
    public string specifications;
    public string mName;
    public int memorySizeGb;
    public float ramCf;

    protected override void Awake()
    {
        base.Awake();
    }

    public override string GetName()
    {
        return mName;
    }

    public override string GetSpecifications()
    {
        return specifications;
    }
}
