/*
 * A hard disk drive that inherits DiskData saving from DiskDrive and reports its serialized name
 * and specifications.
 */
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable

public class Hdd : DiskDrive
{
    public string specifications;
    public string mName;
    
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
