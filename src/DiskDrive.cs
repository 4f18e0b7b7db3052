/*
 * Abstract base for drives whose DiskData is kept across saves; Awake creates a Save.Saver and
 * hooks three events. A new save builds fresh DiskData sized from memorySizeGb, saving packs it
 * into the JSON-serialized svd field, and loading unpacks svd back into diskDat.
 */
using Club.Saves;
using Newtonsoft.Json;
using UnityEngine;

#pragma warning disable

[JsonObject(MemberSerialization.OptIn)]
public abstract class DiskDrive : PCPart, ISaveable
{
    protected Save.Saver m_saver; 
    public Save.Saver saver => m_saver;
    [JsonProperty] DiskData.SaveData svd; 
    public int memorySizeGb;
    public DiskData diskDat;
    protected override void Awake()
    {
        base.Awake();
        m_saver = new Save.Saver(this);
        m_saver.OnLoaded += OnLoaded;
        m_saver.OnNewSave += FirstLaunch;
        m_saver.OnSave += OnSave;
    }
    void OnLoaded()
    {
        diskDat = svd.UploadData();
    }
    void OnSave()
    {
        svd = DiskData.SaveData.GetData(diskDat);
    }

    void FirstLaunch()
    {
        diskDat = new DiskData(memorySizeGb);
    }
}
