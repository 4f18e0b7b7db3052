/*
 * Holds the game catalogue and the player accounts. cachedSteamApps is the catalogue, and Awake
 * sets each entry's id to its array index. accs is the only JSON-saved member, and each account
 * records purchases as SteamApp entries holding that index plus hours played. GetWrapper maps an
 * id to a catalogue entry, and appToSteamApp maps a disk app to one; OnAfterDeserialize rebuilds
 * that map. RegisterAccount selects the first account when none is current, and EnterAccount
 * switches accounts.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json;

[JsonObject(MemberSerialization.OptIn)]
public class SteamShop : MonoBehaviour, ISerializationCallbackReceiver, Club.Saves.ISaveable
{
    public SteamAppWrapper[] cachedSteamApps;

    OSInterface os;

    Dictionary<DiskData.AppWrapper, SteamAppWrapper> appToSteamApp = new Dictionary<DiskData.AppWrapper, SteamAppWrapper>();

    public SteamAccount currAcc { get; private set; } = null;

    [JsonProperty]
    public List<SteamAccount> accs = new List<SteamAccount>();

    public SteamAppWrapper GetSteamWrapper(DiskData.AppWrapper wrp)
    {
        if (!appToSteamApp.ContainsKey(wrp))
            return null;
        return appToSteamApp[wrp];
    }

    /// <summary>
    /// 0-1 |
    /// </summary>
    public float MatchCoefficient(SteamAccount acc, int[] needAppsNameIds)
    {
        // Returns the fraction of the requested name ids that the account owns; for example, 2
        // owned out of 3 gives 0.667. An empty array gives 0/0, which is NaN in float division.
        int matched = 0;
        for (int i = 0; i < needAppsNameIds.Length; i++)
        {
            if (acc.buyedApps.FindIndex(x => GetWrapper(x.appid).appwrp.name == needAppsNameIds[i]) != -1)
            {
                matched++;
            }
        }
        return (float)matched / needAppsNameIds.Length;
    }

    public void EnterAccount(SteamAccount acc)
    {
        currAcc = acc;
    }

    public bool HasApp(SteamAccount acc, SteamAppWrapper wrp)
    {
        return acc.buyedApps.FindIndex(x => wrp.id == x.appid) != -1;
    }

    public void AddGame(SteamAccount acc, SteamAppWrapper wrp)
    {
        // New purchases start at zero hours, and this method does not check for duplicates.
        acc.buyedApps.Add(new SteamApp()
        {
            appid = wrp.id,
            hours = 0,
        });
    }

    public class SteamAccount
    {
        public string name;
        public RefList<SteamApp> buyedApps;

        public SteamAccount()
        {
        }

        public SteamAccount(string name)
        {
            this.name = name;
            // Capacity of 25 purchases; the parameterless constructor leaves buyedApps unset.
            buyedApps = new RefList<SteamApp>(25);
        }
    }

    [System.Serializable]
    public class SteamAppWrapper
    {
        public int id;
        public DiskData.AppWrapper appwrp;
        public int description;
        public Sprite sp;
        public bool multiplayer;
    }

    public struct SteamApp
    {
        public int appid;
        public float hours;
    }

    Club.Saves.Save.Saver m_saver;
    public Club.Saves.Save.Saver saver => m_saver;

    private void Awake()
    {
        m_saver = new Club.Saves.Save.Saver(this);

        os = Sing<OSInterface>.get;
        // Ids come from array position, so purchase records depend on the catalogue order staying
        // fixed.
        cachedSteamApps.Modify((x, i) =>
        {
            if (x.appwrp.window != null)
                x.appwrp.window.bindApp = x.appwrp;
            x.id = i;
        });
    }

    public (bool yes, SteamApp sa) IsLegalSteamApp(DiskData.AppWrapper wrp)
    {
        // Each purchase's appid is used as an index into the catalogue; the first match is
        // returned, and default means no match.
        for (int i = 0; i < currAcc.buyedApps.Count; i++)
        {
            if (wrp == cachedSteamApps[currAcc.buyedApps.arr[i].appid].appwrp)
                return (true, currAcc.buyedApps.arr[i]);
        }
        return (false, default);
    }

    public SteamAppWrapper GetWrapper(int id)
    {
        return cachedSteamApps[id];
    }

    public bool RegisterAccount(string accName)
    {
        // At most 20 accounts, and names must differ by exact string match.
        if (accs.Count >= 20 || accs.FindIndex(x => x.name == accName) != -1)
            return false;
        accs.Add(new SteamAccount(accName));
        // With no account selected, the first stored account becomes current.
        if (currAcc == null)
            currAcc = accs[0];
        return true;
    }

    public void OnBeforeSerialize()
    {
    }

    public void OnAfterDeserialize()
    {
        // Cleared first because Dictionary.Add throws on a repeated key.
        appToSteamApp.Clear();

        for (int i = 0; i < cachedSteamApps.Length; i++)
        {
            appToSteamApp.Add(cachedSteamApps[i].appwrp, cachedSteamApps[i]);
        }
    }
}
