/*
 * Represents a graphics card as a PCPart that also exposes a PCLod through IPCLod for swapping its
 * displayed mesh. On Awake, after the base setup, the PCLod builds or reuses combined meshes for
 * this object's MeshFilter.
 */
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable

public class Gpu : PCPart, PCLod.IPCLod 
{
    public string specifications;
    public string mName;
    public int mhz;
    public int threads;
    public int memorySizeMb;
    public int architecture;
    public float gpuCoeff;
    public float gpuAccelerat;
    [SerializeField] PCLod pclod;

    public PCLod gPClod => pclod;
    protected override void Awake()
    {
        base.Awake();
        pclod.Initialize(GetComponent<MeshFilter>());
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
