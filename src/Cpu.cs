/*
 * Represents a CPU as a PCPart that returns its serialized name and specification text; the speed
 * and heat coefficients are only stored here.
 */
using Club.Saves;
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable

public class Cpu : PCPart
{
    public string specifications;
    public string mName;
    public float cpuCoeff;
    public float cpuAccelerat;
    public float needHeatResistCoeff;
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
