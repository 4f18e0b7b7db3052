/*
 * Disk drive whose name and specification text come straight from the serialized mName and
 * specifications fields.
 */
using UnityEngine;
public class Ssd : DiskDrive {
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
