/*
 * Represents a CPU cooler as a PCPart that returns its serialized name and specification text; fan
 * speed and heat resistance are only stored here.
 */
using Club.Saves;
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable

public class CpuCooler : PCPart
{
    public string specifications;
    public string mName;
    public int revolutionPerMin;
    public float heatResistCoeff;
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
