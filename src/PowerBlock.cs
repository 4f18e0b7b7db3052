/*
 * PC part with inspector-set name and specification text, whose powerWatt caps the total draw
 * PCBlock.IsWorking accepts.
 */
using UnityEngine;

public class PowerBlock : PCPart
{
    public string specifications;
    public string mName;
    public int powerWatt;
    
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
