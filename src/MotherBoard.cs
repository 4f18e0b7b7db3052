/*
 * Represents a motherboard as a PCPart that only reports its serialized name and specification
 * text.
 */
using Newtonsoft.Json;

#pragma warning disable

public class MotherBoard : PCPart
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
