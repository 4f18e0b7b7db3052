/*
 * Holds the state of one club: its review-based rating, the seats, computer tables and vending
 * machines placed inside it, and its save data. Each club registers its collider in a static map
 * in Start. ClubEquipment uses GetClub to find the club that contains it, then AddObject or
 * RemoveObject to sort itself into the right list. Customers get a ClubUser handle, which
 * subscribes a close callback and hands out free seats, tables and machines. Saving stores placed
 * equipment as Save id codes along with wall and floor data; loading replays them later, placing
 * each object again. A static pool lends Steam accounts to PC sessions, skipping accounts already
 * lent.
 */
using Newtonsoft.Json;
using Steamworks;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using Club.Saves;

/// <summary>
/// Only members marked JsonProperty are serialized. ClearAll, named in Finalize, empties both
/// static registries.
/// </summary>
[JsonObject(MemberSerialization.OptIn), Finalize(nameof(ClearAll))]
public class MyClub : MonoBehaviour, ISaveable
{
    /// <summary>
    /// Wrapper that lets a holder raise onClubItemChanged, which code outside MyClub can only
    /// subscribe to as an event.
    /// </summary>
    public struct EventsForTable
    {
        MyClub clb;

        public EventsForTable(MyClub club)
        {
            this.clb = club;
        }

        public void ExecuteClubItemChangedEvent()
        {
            clb.onClubItemChanged();
        }
    }

    /// <summary>
    /// rating is compared with 0.6 in AddRating to decide positive or negative. ratingCoeff is the
    /// review's weight in the running average.
    /// </summary>
    public struct Review
    {
        public int senderName;
        public float rating;
        public float ratingCoeff;
        public int[] words;
        public DayCycle.Data date;
    }

    static HashSet<SteamShop.SteamAccount> accountInUse = new HashSet<SteamShop.SteamAccount>();
    /// <summary>
    /// Apps without multiplayer are always usable. Multiplayer ones need an account owning an app
    /// whose wrapper has the same name; a null account gets false.
    /// </summary>
    public static bool CanUseApp(SteamShop.SteamAppWrapper wrp, SteamShop.SteamAccount acc)
    {
        if (!wrp.multiplayer) return true;

        var steam = Sing<SteamShop>.get;
        return (acc != null) && (acc.buyedApps.FindIndex(x => steam.GetWrapper(x.appid).appwrp.name == wrp.appwrp.name) != -1);
    }

    public static void RemoveSteamUser(SteamShop.SteamAccount acc)
    {
        accountInUse.Remove(acc);
    }

    /// <summary>
    /// Among accounts not already lent out, this picks the one with the highest MatchCoefficient
    /// for needApps, and ties keep the earliest. For example, coefficients 0.2, 0.7, 0.7 pick the
    /// second account. The chosen account stays reserved until RemoveSteamUser.
    /// </summary>
    public static SteamShop.SteamAccount AddSteamUser(int[] needApps)
    {
        var steam = Sing<SteamShop>.get;
        var accs = steam.accs;
        List<(int, float)> cfs = new List<(int, float)>();
        for (int i = 0; i < accs.Count; i++)
        {
            if (accountInUse.Contains(accs[i])) continue;
            cfs.Add((i, steam.MatchCoefficient(accs[i], needApps)));
        }
        int max = 0;
        for (int i = 0; i < cfs.Count; i++)
        {
            if (cfs[i].Item2 > cfs[max].Item2)
            {
                max = i;
            }
        }
        // With no free accounts cfs is empty, and null is returned before cfs[max] is read.
        if (cfs.Count <= 0) return null;
        accountInUse.Add(accs[cfs[max].Item1]);
        return accs[cfs[max].Item1];
    }

    /// <summary>
    /// Accumulates callbacks added by ClubUser instances. OpenClub fires them once and then resets
    /// the list, so each subscriber hears at most one open or close change.
    /// </summary>
    Action onClubClose = StreetWalker.emptyDelegate;
    public event Action onClubItemChanged = StreetWalker.emptyDelegate;
    bool m_open = true;
    /// <summary>
    /// Fires the callbacks whether the club is being opened or closed.
    /// </summary>
    public void OpenClub(bool state)
    {
        m_open = state;
        onClubClose();
        onClubClose = StreetWalker.emptyDelegate;
    }
    public bool open => m_open;

    [JsonProperty]
    public float overallRating { get; private set; }


    [JsonProperty]
    float rateCoeffs;
    [JsonProperty]
    public List<Review> reviewsTexts = new List<Review>();

    [JsonProperty]
    public int positiveRating { get; private set; }
    [JsonProperty]
    public int negativeRating { get; private set; }

    bool achieved = false;

    public void AddRating(Review rev)
    {
        // This is a weighted running average. For example, overallRating 0.5 over total weight 2,
        // plus a review rated 1.0 with weight 2, gives (0.5*2 + 1*2)/4 = 0.75, and rateCoeffs
        // becomes 4.
        overallRating = (overallRating * rateCoeffs + rev.rating * rev.ratingCoeff) / (rateCoeffs + rev.ratingCoeff);
        rateCoeffs += rev.ratingCoeff;

        // The newest review goes first, and only the latest 12 texts are kept, while the counters
        // and the average still include every review.
        reviewsTexts.Insert(0, rev);
        if (reviewsTexts.Count > 12) reviewsTexts.RemoveAt(reviewsTexts.Count - 1);

        if (rev.rating >= 0.6f) positiveRating += 1;
        else negativeRating += 1;

        // achieved is not serialized, so on a fresh instance the achievement call is made again
        // once the positive count reaches 50.
        if(!achieved && (positiveRating >= 50))
        {
            GlobalLoader.SetAchievement("pleased");
            achieved = true;
        }
    }

    

    Collider collid;
    public float lodDistance = 20f;

    [SerializeField]
    Transform doorPosition;
    public Transform[] enters;

    [SerializeField]
    WashableFloor floor;
    public CustomizedWall[] walls;

    /// <summary>
    /// Mean of the walls' fullness values; for example, walls at 0.2 and 0.6 give 0.4.
    /// </summary>
    public float interiorRating
    {
        get
        {
            float res = 0f;
            for(int i = 0; i < walls.Length; i++)
            {
                res += walls[i].fullness;
            }
            return res / walls.Length;
        }
    }

    List<Sitter> sitters = new List<Sitter>();
    [NonSerialized]
    public List<ComputerTable> tables = new List<ComputerTable>();
    List<VendingMachineClub> vendMachines = new List<VendingMachineClub>();

    public string clubName
    {
        get
        {
            // Falls back to a fixed name whenever the Steam persona call throws.
            try
            {
                return Steamworks.SteamFriends.GetPersonaName() + "'s Club";
            }
            catch 
            {
                return "Sharon's Club";
            }
        }
    }

    /// <summary>
    /// The three id lists hold Save codes of placed equipment, filled in OnSave and replayed in
    /// OnLoaded.
    /// </summary>
    [JsonProperty]
    List<ushort> sitterIds;
    [JsonProperty]
    List<ushort> tablesIds;
    [JsonProperty]
    List<ushort> machinesIds;
    Save.Saver m_saver;

    [JsonProperty]
    byte[] washFloorData;
    [JsonProperty]
    int[][,] customWallData;
    public Save.Saver saver => m_saver;

    private void OnLoaded()
    {
        // The restore is deferred through Utils.LateStart rather than run inside the load
        // callback.
        Utils.LateStart(3, () =>
        {
            Save sv;
            var mn = Sing<SaveManager>.get;

            for (int i = 0; i < walls.Length; i++)
            {
                // customWallData is indexed per wall, so it needs at least walls.Length entries,
                // as OnSave writes them.
                new CustomizedWall.ClubSaveData(walls[i]).SetWallIds(customWallData[i]);
            }

            new WashableFloor.ClubSaveData(floor).LoadTex(washFloorData);

            if (sitterIds != null)
            {
                // Ids with no matching object are skipped. Each found object calls its own Place,
                // which finds this club from its bounds and re-adds itself through AddObject.
                sitterIds.Modify(x =>
                {
                    if ((sv = mn.GetObjectByIdCode(x)) != null)
                    {
                        sv.GetComponent<Sitter>().Place();
                    }
                });
            }
            if (tablesIds != null)
            {
                ComputerTable tab;
                tablesIds.Modify(x =>
                {
                    if ((sv = mn.GetObjectByIdCode(x)) != null)
                    {
                        (tab = sv.GetComponent<ComputerTable>()).Place();
                    }
                });
            }
            if (machinesIds != null)
            {
                machinesIds.Modify(x =>
                {
                    if ((sv = mn.GetObjectByIdCode(x)) != null)
                    {
                        sv.GetComponent<VendingMachineClub>().Place();
                    }
                });
            }
        });      
    }

    private void OnSave()
    {
        // One entry per wall, in the same order OnLoaded reads them back.
        customWallData = new int[walls.Length][,];
        for (int i = 0; i < customWallData.Length; i++)
        {
            customWallData[i] = new CustomizedWall.ClubSaveData(walls[i]).GetWallIds();
        }

        washFloorData = new WashableFloor.ClubSaveData(floor).SaveTex();

        Save sv;
        sitterIds = new List<ushort>();
        tablesIds = new List<ushort>();
        machinesIds = new List<ushort>();

        // Destroyed entries are skipped, and objects without a Save component are left out of the
        // save.
        for (int i = 0; i < sitters.Count; i++)
        {
            if (sitters[i] == null) continue;
            if ((sv = sitters[i].GetComponent<Save>()) != null)
            {
                sitterIds.Add(sv.code);
            }
        }

        for (int i = 0; i < tables.Count; i++)
        {
            if (tables[i] == null) continue;
            if ((sv = tables[i].GetComponent<Save>()) != null)
            {
                tablesIds.Add(sv.code);
            }
        }

        for (int i = 0; i < vendMachines.Count; i++)
        {
            if (vendMachines[i] == null) continue;
            if ((sv = vendMachines[i].GetComponent<Save>()) != null)
            {
                machinesIds.Add(sv.code);
            }
        }
    }

    private void Awake()
    {
        // Save callbacks are wired in Awake so they exist before any load is replayed.
        m_saver = new Save.Saver(this);
        m_saver.OnLoaded += OnLoaded;
        m_saver.OnSave += OnSave;
    }

    private void Start()
    {
        collid = GetComponent<Collider>();
        // Registration happens in Start, so GetClub cannot find this club before then.
        clubBounds.Add(this, collid);


    }

    static Dictionary<MyClub, Collider> clubBounds = new Dictionary<MyClub, Collider>();
    /// <summary>
    /// Returns the first registered club for which Utils.Contains(club bounds, bnds) holds, or
    /// null. Dictionary enumeration order decides between overlapping clubs.
    /// </summary>
    public static MyClub GetClub(Bounds bnds)
    {
        foreach (var i in clubBounds.Keys)
        {
            var bound = clubBounds[i].bounds;
            if (Utils.Contains(bound, bnds))
            {
                return i;
            }
        }
        return null;
    }

    public ClubUser GetClubUser(Action clubClose)
    {
        return new ClubUser(this, clubClose);
    }

    /// <summary>
    /// A handle a customer holds during a visit. Release unsubscribes the close callback, and the
    /// valid flag makes repeat calls on the same copy do nothing.
    /// </summary>
    public struct ClubUser
    {
        bool valid;

        public MyClub club { get; private set; }
        Action clubCloseAct;

        public static bool GoClubChance(MyClub club)
        {
            // Clubs with six or fewer reviews always attract. Otherwise the chance is
            // overallRating^1.5; for example, a rating of 0.64 gives 0.512, about a 51% chance.
            if ((club.positiveRating + club.negativeRating) <= 6) return true;
            float rat = club.overallRating;
            rat = Mathf.Pow(rat, 1.5f);
            return UnityEngine.Random.Range(0f, 1f) <= rat;
        }

        public ClubUser(MyClub club, Action onClubClose)
        {
            valid = true;

            this.club = club;
            clubCloseAct = onClubClose;

            club.onClubClose += clubCloseAct;
        }

        public Vector3 doorPosition => club.doorPosition.position;

        public bool opened => club.open;

        public float floorClearness => club.floor.clearness;

        public void Release()
        {
            if (!valid) return;
            valid = false;

            club.onClubClose -= clubCloseAct;
        }

        /// <summary>
        /// Returns the first machine, in placement order, that CanBeOrdered reports as available.
        /// </summary>
        public (bool succ, VendingMachineClub machine) GetFreeVendingMachine()
        {
            var vms = club.vendMachines;
            for (int i = 0; i < vms.Count; i++)
            {
                if (vms[i].CanBeOrdered())
                {
                    return (true, vms[i]);
                }
            }
            return (false, null);
        }

        public (bool, Sitter.SitterUser) GetFreeSitter()
        {
            var sitts = club.sitters;
            for (int i = 0; i < sitts.Count; i++)
            {
                // Asking a seat for a user already marks one of its sit points taken and activates
                // the seat, so only a success is kept.
                var freeSt = sitts[i].GetSitterUser();
                if (freeSt.Item1)
                {
                    return freeSt;
                }
            }
            return (false, default);
        }

        public float interiorRating => club.interiorRating;

        public void LeaveReview(Review review)
        {
            club.AddRating(review);
        }

        public bool HasFreeTable(out ComputerTable tab)
        {
            tab = null;
            var tabs = club.tables;
            for (int i = 0; i < tabs.Count; i++)
            {
                // Each table is tried once in list order. It needs a random roll under its
                // PriceAcceptChance and then CheckTable; a failed roll moves on to the next table.
                // A table with chance 0.3 is picked on about 30% of the passes that reach it.
                if (UnityEngine.Random.Range(0f, 1f) <= tabs[i].PriceAcceptChance() && tabs[i].CheckTable())
                {
                    tab = tabs[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs the same random pass as HasFreeTable but rolls afresh, so a true from HasFreeTable
        /// does not guarantee a table here. The chosen table issues a TableUser tied to banishAct.
        /// </summary>
        public (bool, ComputerTable.TableUser) GetFreeTable(Action banishAct)
        {
            var tabs = club.tables;
            for (int i = 0; i < tabs.Count; i++)
            {
                if (UnityEngine.Random.Range(0f, 1f) <= tabs[i].PriceAcceptChance() && tabs[i].CheckTable())
                {
                    var usr = tabs[i].GetTableUser(banishAct);
                    return (true, usr);
                }
            }
            return (false, default);
        }
    }

    public static MyClub[] GetClubs()
    {
        return clubBounds.Keys.ToArray();
    }

    public static void ClearAll()
    {
        clubBounds.Clear();
        accountInUse.Clear();
    }



    void UsualRemove(ClubEquipment item)
    {

    }

    void UsualAdd(ClubEquipment item)
    {

    }

    public void RemoveObject(ClubEquipment item)
    {
        UsualRemove(item);

        // Only ComputerTable changes raise onClubItemChanged. A ComputerItem is kept in no list
        // but is detached from its table, and other types are ignored.
        switch (item)
        {
            case VendingMachineClub clb:
                vendMachines.Remove(clb);
                break;
            case Sitter sttr:
                sitters.Remove(sttr);
                break;
            case ComputerTable tb:
                tables.Remove(tb);
                onClubItemChanged();
                break;
            case ComputerItem itm:
                itm.ClearTable();
                break;
            default:
                return;
        }
    }

    public void AddObject(ClubEquipment item)
    {
        UsualAdd(item);

        switch(item)
        {
            case VendingMachineClub clb:
                // Removing before adding keeps each object in a list at most once and moves it to
                // the end when it is placed again.
                vendMachines.Remove(clb);
                vendMachines.Add(clb);
                break;
            case Sitter sttr:
                sitters.Remove(sttr);
                sitters.Add(sttr);
                break;
            case ComputerTable tb:
                tables.Remove(tb);
                tables.Add(tb);
                onClubItemChanged();
                break;
            case ComputerItem itm:
                var toDest = itm;
                // SetTable is called, in list order, for each table whose check collider bounds
                // contain the item's collider bounds.
                tables.Modify(x => 
                {
                    if (Utils.Contains(x.checkCollid_c.bounds, item.collid.bounds))
                    {
                        toDest.SetTable(x);
                    }
                });
                break;
            default:
                return;
        }
    }
}
