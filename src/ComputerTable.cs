/*
 * Models a club computer table with six component slots (monitor, keyboard, headphone, mouse, PC,
 * seat). Each slot is filled by placing an item whose collider sits inside that slot's collider.
 * Filling or emptying a slot redraws a status mesh that marks the missing parts, and sends one
 * deferred change notice to the items and the attached club. A TableUser value is created for a
 * visitor session: it marks the table used, freezes the price, arranges and locks the items,
 * counts earnings, handles food and the seat slide, and undoes this on Release. The file also
 * holds small helper structs for byte pairs and tolerance-compared edges.
 */
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// With opt-in serialization, price is the only member here that Json.NET writes, because it is the
/// only one marked JsonProperty.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class ComputerTable : ClubEquipment, Club.Saves.ISaveable {
    /// <summary>
    /// Maps each component's exact runtime type to two fields: [0] is the slot field and [1] is the
    /// collider that bounds that slot. Keyboard, headphone and mouse all share keyMouse_c. An item
    /// whose type is not one of these six keys makes the lookup throw KeyNotFoundException.
    /// </summary>
    private static Dictionary<Type, FieldInfo[]> itemdict = new Dictionary<Type, FieldInfo[]>();

    static ComputerTable() {
        Type t = typeof(ComputerTable);
        itemdict.Add(typeof(MonitorClub), new FieldInfo[] { t.GetField("monitor"), t.GetField("monitor_c") });
        itemdict.Add(typeof(KeyboardClub), new FieldInfo[] { t.GetField("keyboard"), t.GetField("keyMouse_c") });
        itemdict.Add(typeof(HeadphoneClub), new FieldInfo[] { t.GetField("headphone"), t.GetField("keyMouse_c") });
        itemdict.Add(typeof(MouseClub), new FieldInfo[] { t.GetField("mouse"), t.GetField("keyMouse_c") });
        itemdict.Add(typeof(PcClub), new FieldInfo[] { t.GetField("pc"), t.GetField("pc_c") });
        itemdict.Add(typeof(ClubSeat), new FieldInfo[] { t.GetField("seat"), t.GetField("seat_c") });
    }

    /// <summary>
    /// Returns only the slot field. obj is not read.
    /// </summary>
    private static FieldInfo GetVal(ComputerTable obj, ComputerItem itm) => itemdict[itm.GetType()][0];
    private static FieldInfo GetVal(ComputerTable obj, ComputerItem itm, out Collider col) {
        col = itemdict[itm.GetType()][1].GetValue(obj) as Collider;
        return itemdict[itm.GetType()][0];
    }

    public Collider checkCollid_c, seat_c, keyMouse_c, monitor_c, pc_c, headphone_c;
    public MonitorClub monitor;
    public KeyboardClub keyboard;
    public HeadphoneClub headphone;
    public MouseClub mouse;
    public PcClub pc;
    public ClubSeat seat;
    public Transform restPos;

    /// <summary>
    /// Builds a fresh array on each read. The order (monitor, keyboard, headphone, mouse, pc, seat)
    /// matches collectionRatingWeights and the UV slots in UpdateMeshCheckers.
    /// </summary>
    private ComputerItem[] itemCollection => new ComputerItem[] { monitor, keyboard, headphone, mouse, pc, seat };

    [HideInInspector, JsonProperty]
    public int price;

    /// <summary>
    /// Same as completelyBuilded, plus the monitor's canEnter flag. The headphone is never
    /// required.
    /// </summary>
    private bool ReadyForUser() {
        return monitor != null &&
               keyboard != null &&
               mouse != null &&
               pc != null &&
               seat != null &&
               monitor.canEnter;
    }

    public bool used { get; private set; } = false;
    public bool completelyBuilded {
        get => monitor != null &&
               keyboard != null &&
               mouse != null &&
               pc != null &&
               seat != null;
    }

    #region users

    public TableUser GetTableUser(Action onBanish) => new TableUser(this, onBanish);

    /// <summary>
    /// Read-only view of which slots are filled and whether the table is attached to a club.
    /// </summary>
    public struct EducatorData {
        ComputerTable table;

        public EducatorData(ComputerTable table) {
            this.table = table;
        }

        public bool putted => table.attachedClub != null;
        public bool mouse => table.mouse != null;
        public bool keyboard => table.keyboard != null;
        public bool monitor => table.monitor != null;
        public bool pc => table.pc != null;
        public bool seat => table.seat != null;
    }

    /// <summary>
    /// TableUser is a struct, so each copy has its own locked, valid, mousePos and puttedItems
    /// reference. Call Lock, Unlock and Release on the same copy the caller keeps.
    /// </summary>
    public struct TableUser {
        ComputerTable table;
        HeadphoneClub headph;
        ClubSeat seatt;
        PcClub pcClb;
        MouseClub msClb;
        KeyboardClub keyClb;
        MonitorClub monitClb;
        SingleCoroutine corut;
        public List<(Item, Eatable)> puttedItems;
        (Mesh, Material) mouse;
        (Mesh, Material) headphone;
        DynamicTransform mousePos;
        Quaternion rot;
        /// <summary>
        /// 0 means never locked, 1 means locked, 2 means unlocked again. LockAllItems runs only
        /// when this is not 1, and UnlockAllItems runs only when it is 1.
        /// </summary>
        int locked;
        Action banish;

        public bool check {
            get {
                // Drops displaced components first, so readiness reflects where the items are now.
                table.UpdateTable();
                return table.ReadyForUser();
            }
        }

        public bool hasHeadphone { get; private set; }

        public float componentRating => table.componentRating;

        public (Vector3, Vector3) standPosition => table.seat.rearSidePosDir;
        public (Vector3, Vector3) standPositionInversed => table.seat.rearSidePosDirInv;
        public (Vector3, Vector3) seatPosition => (table.restPos.position, table.restPos.forward);

        public void PushSeat(float time, bool forward) {
            corut.StartCoroutine(SeatPush(time, forward));
        }

        /// <summary>
        /// Set price over recommended price, e.g. 60 / 50 gives 1.2.
        /// </summary>
        public float relativePrice => (float)table.price / table.recommendedPrice;

        public Vector3 moneyPos {
            get {
                return table.transform.TransformPoint(new Vector3(-0.178f, 0.177f, 0.558f));
            }
        }

        public void StartCountMoney() {
            // A startPlayTime of 0 means "not counting", so earnedMoney returns 0 until this is
            // called.
            table.startPlayTime = Time.time;
        }

        public int earnedMoney {
            get {
                return Mathf.RoundToInt(table.earnedMoney);
            }
        }

        public void EndCountMoney() {
            table.startPlayTime = 0;
        }

        /// <summary>
        /// Each item goes to foodPositions[i], so more items than food positions throws.
        /// Random.Range with ints excludes its upper bound, so the extra yaw is 0 to 179 degrees.
        /// </summary>
        public void PutFoodsOnTable(Item[] items) {
            puttedItems.Clear();
            puttedItems.AddRange(items.Select(x => (x, x.GetComponent<Eatable>())));
            for (int i = 0; i < items.Length; i++) {
                Item itm = items[i];
                itm.gameObject.SetActive(true);
                itm.transform.eulerAngles = items[i].putRot;
                itm.transform.rotation = Quaternion.Euler(0, UnityEngine.Random.Range(0, 180), 0) * itm.transform.rotation;
                Bounds bnd = itm.GetComponent<MeshRenderer>().bounds;
                itm.transform.position = Utils.LandedSpawn(table.transform.TransformPoint(table.foodPositions[i]), itm.transform, bnd);
                itm.LockForInteract(true);
            }
        }

        public (Eatable.FoodType, Mesh, Material, Matrix4x4) GetTableFood() {
            Bounds bnd = table.keyMouse_c.bounds;
            // Searches the keyboard/mouse slot volume for food the visitor did not get through
            // PutFoodsOnTable. Only items whose id is in the vending machine's buy list count.
            Collider[] cols = Physics.OverlapBox(bnd.center, bnd.extents, Quaternion.identity, CachedLayers.pushCastLayer1);
            for (int i = 0; i < cols.Length; i++) {
                Eatable food = cols[i].GetComponent<Eatable>();
                Item itm;
                if (food != null &&
                    (itm = food.GetComponent<Item>()) != null &&
                    puttedItems.FindIndex(z => z.Item2 == food) == -1 &&
                    VendingMachine.buyItemArray.Select(fg => fg.Item1).Contains(itm.getId)) {
                    // Unity destroys the object at the end of the frame, so its mesh, material and
                    // scale can still be read in the return below.
                    UnityEngine.Object.Destroy(food.gameObject);
                    return (food.foodType,
                            food.GetComponent<MeshFilter>().sharedMesh,
                            food.GetComponent<MeshRenderer>().sharedMaterials[0],
                            Matrix4x4.TRS(Vector3.zero, Quaternion.identity, food.transform.localScale));
                }
            }
            // Sentinel result when no qualifying food was found.
            return (Eatable.FoodType.None, null, null, Matrix4x4.identity);
        }

        public Vector3 pushVector => table.restPos.forward * 0.5f;

        /// <summary>
        /// A backward push moves the seat from restPos to restPos minus pushVector (0.5 units
        /// back). A forward push runs the other way because v flips the lerp factor from 0→1 to
        /// 1→0. Lerp clamps the factor, so overshoot on the last frame does no harm. The final line
        /// snaps to the exact end point, which also covers time ≤ 0.
        /// </summary>
        IEnumerator SeatPush(float time, bool forward) {
            float timer = 0;
            (float, float) v = (0f, 1f);
            if (forward) v = (1f, -1f);
            float delta = 0;
            while (timer < time) {
                yield return null;
                timer += Time.deltaTime;
                delta = timer / time;
                Vector3 pos = Vector3.Lerp(table.restPos.position, table.restPos.position - pushVector, v.Item1 + v.Item2 * delta);
                seatt.SetRelatedPos(pos);
            }
            seatt.SetRelatedPos(forward ? table.restPos.position : table.restPos.position - pushVector);
        }

        public bool valid { get; private set; }

        /// <summary>
        /// Graphics.DrawMesh renders for one frame only, so this must be called every frame.
        /// Without a bind, the mouse is drawn where it was last placed. With a bind, it is placed
        /// 0.15 along the bind's up axis at the stored height.
        /// </summary>
        public void DrawMouse(Transform bind) {
            if (bind != null) {
                rot = Quaternion.LookRotation(-Vector3.Cross(Vector3.up, bind.transform.right));
                Vector3 pos = bind.transform.position + bind.transform.up * 0.15f;
                pos.y = mousePos.position.y;
                mousePos.position = pos;
            }
            Graphics.DrawMesh(mouse.Item1, Matrix4x4.TRS(mousePos.position, rot, Vector3.one), mouse.Item2, 0);
        }

        public void DrawHeadphone(Transform bind) {
            Vector3 pos = table.headphone.transform.position;
            Quaternion hrot = table.headphone.transform.rotation;
            if (bind != null) {
                pos = bind.transform.position;
                hrot = bind.transform.rotation;
            }
            Graphics.DrawMesh(headphone.Item1, Matrix4x4.TRS(pos, hrot, Vector3.one), headphone.Item2, 0);
        }

        public void LockAllItems() {
            // Guards against locking twice. A second call would fetch another DynamicTransform and
            // recapture the meshes.
            if (locked == 1) return;
            locked = 1;
            if (mousePos == null) {
                mousePos = Sing<GlobalLoader>.get.GetDynamicTransform(table.mouse.transform.position);
            }
            if (hasHeadphone) headphone = table.headphone.GetMeshData();
            // Keeps only the table's yaw, so the monitor and keyboard positions computed from
            // restPos stay level.
            table.transform.eulerAngles = new Vector3(0, table.transform.eulerAngles.y, 0);
            rot = table.mouse.transform.rotation;
            // The monitor goes 0.8 ahead of the rest point and the keyboard 0.4 ahead and 0.1 to
            // the left. Both keep their own heights. Both are then turned to face along dir, the
            // direction from the monitor toward the seat.
            Vector3 pos = table.restPos.position + table.restPos.forward * 0.8f;
            pos.y = table.monitor.transform.position.y;
            table.monitor.transform.position = pos;
            pos = table.restPos.position + table.restPos.forward * 0.4f - table.restPos.right * 0.1f;
            pos.y = table.keyboard.transform.position.y;
            table.keyboard.transform.position = pos;
            Vector3 dir = Utils.ProjectBy(-table.monitor.transform.position + table.seat.transform.position, 1, 0, 1);
            table.keyboard.transform.rotation = Quaternion.LookRotation(dir);
            // Captured after the items are moved, so DrawMouse can render the mouse mesh while the
            // real mouse is activated and locked.
            mouse = table.mouse.GetMeshData();
            table.monitor.transform.rotation = Quaternion.LookRotation(dir);
            table.Activate();
            table.seat.Activate();
            table.monitor.Activate();
            table.mouse.Activate();
            table.headphone?.Activate();
            table.keyboard.Activate();
        }

        public void UnlockAllItems() {
            if (locked != 1) return;
            locked = 2;
            // Returns the borrowed transform to the loader and clears it, so the next LockAllItems
            // borrows a new one.
            Sing<GlobalLoader>.get.ReturnDynamicTransform(mousePos);
            mousePos = null;
            table.Deactivate();
            seatt.Deactivate();
            monitClb.Deactivate();
            msClb.Deactivate();
            headph?.Deactivate();
            keyClb.Deactivate();
        }

        public void SetRestPositions() {
            seatt.SetRestPos(table.restPos);
        }

        /// <summary>
        /// Copies the price into seansTarif, so changing the price mid-session does not change this
        /// session's earnings. It also subscribes onBanish to BanishPlayer and caches the current
        /// components, which UnlockAllItems later deactivates.
        /// </summary>
        public TableUser(ComputerTable table, Action onBanish) : this() {
            locked = 0;
            table.seansTarif = table.price;
            banish = onBanish;
            table.banishAct += banish;
            valid = true;
            puttedItems = new List<(Item, Eatable)>();
            mousePos = null;
            rot = Quaternion.identity;
            mouse = default;
            headphone = default;
            corut = new SingleCoroutine(table);
            hasHeadphone = table.headphone != null;
            this.table = table;
            table.used = true;
            monitClb = table.monitor;
            msClb = table.mouse;
            keyClb = table.keyboard;
            headph = table.headphone;
            pcClb = table.pc;
            seatt = table.seat;
        }

        public PcClub.PCUser GetPCUser(int[] needAppsNameIds, Action onPcBlockChanged) {
            return new PcClub.PCUser(table.pc, needAppsNameIds, onPcBlockChanged);
        }

        public void Release() {
            // valid makes a second Release on the same copy do nothing, so banish is not
            // unsubscribed twice.
            if (!valid) return;
            table.banishAct -= banish;
            EndCountMoney();
            // Destroys the food this user put on the table.
            puttedItems.Modify(x => {
                UnityEngine.Object.Destroy(x.Item1.gameObject);
            });
            valid = false;
            table.used = false;
        }
    }

    #endregion

    #region work

    /// <summary>
    /// Weights follow itemCollection order and sum to 5.25. The table's own rating adds 1.25 more.
    /// </summary>
    private float[] collectionRatingWeights = new float[] { 1.25f, 0.35f, 0.8f, 0.35f, 1.5f, 1f };
    /// <summary>
    /// Weighted average with divisor 6.5, returning 0 until all required parts are placed. A
    /// missing headphone adds 0 but its 0.8 stays in the divisor. With every rating 1 and no
    /// headphone: (5.25 - 0.8 + 1.25) / 6.5 ≈ 0.877.
    /// </summary>
    public float componentRating {
        get {
            if (!completelyBuilded) return 0;
            float rat = 0;
            ComputerItem[] col = itemCollection;
            col.Modify((x, y) => {
                if (x != null) rat += x.rating * collectionRatingWeights[y];
            });
            rat += rating * 1.25f;
            return rat / (collectionRatingWeights.Sum() + 1.25f);
        }
    }
    float startPlayTime = 0;
    int seansTarif = 0;
    public float earnedMoney {
        get {
            if (startPlayTime == 0) return 0;
            // Pays seansTarif per 87.5 seconds of play, rounded to one decimal. A tariff of 50
            // over 175 s gives 100.0.
            return (float)Math.Round(seansTarif * ((Time.time - startPlayTime) / 87.5f),1);
        }
    }

    public int recommendedPrice {
        get {
            // Grows in whole steps with the rating: a rating of 2 gives 7 + floor(24.4) = 31. An
            // unbuilt table rates 0, so it gives 7.
            return 7 + Mathf.FloorToInt(componentRating * 12.2f);
        }
    }

    /// <summary>
    /// Prices at or below the recommended price accept with chance 1. The chance falls linearly to
    /// 0.3 at 1.2 times the recommended price, and above that it is 0. For example, a ratio of 1.1
    /// gives 0.3 + 0.5 × 0.7 = 0.65.
    /// </summary>
    public float PriceAcceptChance() {
        var res = (float)price / recommendedPrice;
        if (res < 1) res = 1;
        if (res > 1.2f) return 0;
        return 0.3f + (0.2f - (res - 1)) / 0.2f * 0.7f;
    }

    void UpdateTable() {
        ComputerItem[] itms = new ComputerItem[] { monitor, keyboard, headphone, mouse, pc, seat };
        // Parallel to itms: each item is tested against its slot collider, so the three desk items
        // all use keyMouse_c.
        Collider[] cols = new Collider[] { monitor_c, keyMouse_c, keyMouse_c, keyMouse_c, pc_c, seat_c };
        for (int i = 0; i < itms.Length; i++) {
            if (itms[i] == null) continue;
            if (!Utils.Contains(cols[i].bounds, itms[i].collid.bounds)) RemoveItem(itms[i]);
        }
    }

    public bool CheckTable() {
        if (used) return false;
        UpdateTable();
        return ReadyForUser();
    }

    public bool SetItem(ComputerItem itm) {
        FieldInfo targInfo = GetVal(this, itm, out Collider col);
        // A filled slot is never replaced. The caller has to remove the current item first.
        if (targInfo.GetValue(this) != null) return false;
        // Only an item lying fully inside its slot collider is accepted.
        if (Utils.Contains(col.bounds, itm.collid.bounds)) {
            targInfo.SetValue(this, itm);
            NotifyItems();
            // A completed table hides the status mesh, and an incomplete one refreshes it.
            if (completelyBuilded) DestroyTableDescriptor();
            else CreateOrUpdateTableDescriptor();
            return true;
        }
        return false;
    }

    public List<T> GetItems<T>() where T : class {
        List<T> res = new List<T>();
        Type t = typeof(T);
        itemCollection.Modify(x => {
            T ob;
            // Uses GetComponent on each placed item, so T may be any component or interface the
            // item carries.
            if (x != null && (ob = x.GetComponent(t) as T) != null) res.Add(ob);
        });
        return res;
    }

    /// <summary>
    /// Coalesces notifications: changes made before the deferred LateAct callback runs produce one
    /// OnTableChanged pass and one club event.
    /// </summary>
    private bool endUpdate = false;
    void NotifyItems() {
        if (endUpdate) return;
        endUpdate = true;
        Sing<GlobalLoader>.get.LateAct(() => {
            itemCollection.Modify(x => {
                if (x != null) x.OnTableChanged(this);
            });
            endUpdate = false;
            if (attachedClub != null)
                new MyClub.EventsForTable(attachedClub).ExecuteClubItemChangedEvent();
        }, 0);
    }

    public void RemoveItem(ComputerItem itm) {
        FieldInfo targInfo = GetVal(this, itm, out Collider col);
        // The slot is cleared only if it holds this exact item. Notification still happens either
        // way.
        if (itm == targInfo.GetValue(this)) {
            targInfo.SetValue(this, null);
            if (completelyBuilded) DestroyTableDescriptor();
            else CreateOrUpdateTableDescriptor();
        }
        NotifyItems();
    }

    void ClearItems() {
        ComputerItem[] items = itemCollection;
        items.Modify(x => {
            if (x != null) {
                x.ClearTable();
            }
        });
    }

    protected override void OnPlace() {
        // Shows the status mesh after a delay if placed incomplete. The reminder dialog appears
        // only once, because loader.tableHelp is set.
        Utils.LateStart(1, this, () => {
            if (!completelyBuilded) CreateOrUpdateTableDescriptor();
        });
        if (!loader.tableHelp) {
            var dialog = Sing<Player>.get.OpenDialog<ReminderDialog>(this, this);
            dialog?.Open(Language.ReadSentence(7206, true), 3);
            loader.tableHelp = true;
        }
    }

    /// <summary>
    /// Detaches every placed component from this table when the table is picked up.
    /// </summary>
    protected override void OnTake() {
        Utils.LateStart(1, this, () => {
            DestroyTableDescriptor();
        });
        ClearItems();
    }

    /// <summary>
    /// Starts with a placeholder delegate, so BanishPlayer can invoke it with no null check even
    /// when no user is subscribed.
    /// </summary>
    public event Action banishAct = StreetWalker.emptyDelegate;

    public void BanishPlayer() {
        if (used == false) return;
        banishAct();
    }

    private void OnDestroy() {
        // descrMesh is this table's own instantiated copy, so it is destroyed with the table.
        Destroy(descrMesh);
        descrMesh = null;
    }

    /// <summary>
    /// Each slot's quad uses the four UVs at 8 + 8·i, i.e. 8, 16 … 48 for the seat. cachedUvs
    /// therefore needs at least 52 entries. Sprite 1 marks a present part and sprite 2 a missing
    /// one.
    /// </summary>
    void UpdateMeshCheckers() {
        descrMesh.MarkDynamic();
        ComputerItem[] items = itemCollection;
        int descrCachedIndex = 8 + 0;
        for (int i = 0; i < items.Length; i++) {
            if (items[i] != null) {
                Array.Copy(descrSprites[1].uv, 0, cachedUvs, descrCachedIndex, 4);
            } else {
                Array.Copy(descrSprites[2].uv, 0, cachedUvs, descrCachedIndex, 4);
            }
            descrCachedIndex += 8;
        }
        descrMesh.uv = cachedUvs;
    }

    

    #region descriptor

    [SerializeField]
    Transform[] foodPositions_t;
    Vector3[] foodPositions;
    ComputerTableDescriptor tabledescr;
    Sprite[] descrSprites;
    Material[] descrMats;
    Mesh descrMesh;
    [SerializeField]
    Vector3 descriptorPos;
    Vector2[] cachedUvs;
    GlobalLoader loader;

    /// <summary>
    /// Places the status mesh at descriptorPos in table space, turned 90° about Y and scaled to
    /// 0.2.
    /// </summary>
    Matrix4x4 descrMatrix => Matrix4x4.TRS(transform.TransformPoint(descriptorPos), transform.rotation * Quaternion.Euler(0, 90, 0), Vector3.one * 0.2f);

    public class ComputerTableDescriptor : Raycast {
        void Start() {
            pl = Sing<Player>.get;
        }
        public void Init(ComputerTable table) {
            this.table = table;
        }
        float distance = 2.5f;
        Player pl;
        ComputerTable table;
        public override void OnRaycast(float dist) {
            
        }
        /// <summary>
        /// Shows the help label only within 2.5 units, when the player is in no mode, and for an
        /// unready table attached to a club.
        /// </summary>
        bool Condition(float dist) {
            return dist <= distance && !pl.AnyMode() && !table.ReadyForUser() && table.attachedClub != null;
        }
        bool casted;
        /// <summary>
        /// Shows or hides the label whenever the condition changes while the ray stays on the
        /// table.
        /// </summary>
        public override void DuringCast(float dist) {
            if (casted && !Condition(dist)) {
                EndRaycast(0);
            } else if(!casted && Condition(dist)) {
                StartRaycast(0);
            }
        }
        public override void StartRaycast(float dist) {
            casted = false;
            if (!Condition(dist)) return;
            casted = true;
            var res = Sing<DataShower>.get.ShowLabel<TableDescriptor>(this);
            if (res == null) return;
            res.UpdateLabel(table);
        }
        public override void EndRaycast(float dist) {
            casted = false;
            Sing<DataShower>.get.HideLabel(this, 0.65f);
        }
        /// <summary>
        /// Hides the label immediately when the descriptor is disabled, if a DataShower still
        /// exists.
        /// </summary>
        private void OnDisable() {
            DataShower showr = Sing<DataShower>.get;
            if (showr != null) showr.HideLabel(this, -1);
        }
    }

    bool descriptorCreated = false;
    /// <summary>
    /// UVs are refreshed on every call, but the draw callback is registered only once. The callback
    /// draws both materials each frame and returns true after the flag is cleared or the table is
    /// destroyed.
    /// </summary>
    void CreateOrUpdateTableDescriptor() {
        UpdateMeshCheckers();
        if (descriptorCreated) return;
        loader.Updater(() => {
            if (descriptorCreated == false || this == null) { descriptorCreated = false; return true; }
            Matrix4x4 mat = descrMatrix;
            Graphics.DrawMesh(descrMesh, mat, descrMats[0], 0);
            Graphics.DrawMesh(descrMesh, mat, descrMats[1], 0); 
            return false;
        });
        descriptorCreated = true;
    }

    /// <summary>
    /// Only clears the flag. The registered callback sees it on its next run and stops drawing.
    /// </summary>
    void DestroyTableDescriptor() {
        descriptorCreated = false;
    }

    #endregion

    #region saver

    public Club.Saves.Save.Saver saver => m_saver;

    Club.Saves.Save.Saver m_saver;
    void Awake() {
        m_saver = new Club.Saves.Save.Saver(this);
    }

    #endregion

    protected override void OnStart() {
        // Food spots are stored as local positions, and their marker objects are removed.
        foodPositions = foodPositions_t.Select(x => x.localPosition).ToArray();
        foodPositions_t.Modify(x => Destroy(x.gameObject));
        loader = Sing<GlobalLoader>.get;
        descrMats = loader.compTableDescrMats;
        descrSprites = loader.compTableDescrSprites;
        // Uses an instance copy, so UV edits do not change the shared cached mesh.
        descrMesh = Instantiate(GlobalLoader.cachedDescrMesh);
        cachedUvs = descrMesh.uv;
        // A price of 0 or less defaults to the recommended price, which is 7 for a table not yet
        // built.
        if (!(price > 0)) price = recommendedPrice;
    }

    #endregion
}

#region stuff

public struct byte2 {
    public byte x, y;

    public byte2(byte x, byte y) {
        this.x = x; this.y = y;
    }
    /// <summary>
    /// Casts without checks. In C#'s default unchecked context, 300 becomes 44.
    /// </summary>
    public byte2(int x, int y) {
        this.x = (byte)x; this.y = (byte)y;
    }
}

/// <summary>
/// Edges match within 0.001 per endpoint in either direction, so (a,b) equals (b,a).
/// </summary>
public struct EdgeComparer : IEqualityComparer<Edge> {
    public bool Equals(Edge x, Edge y) {
        return ((x.f - y.f).magnitude <= 0.001f && (x.s - y.s).magnitude <= 0.001f) ||
               ((x.f - y.s).magnitude <= 0.001f && (x.s - y.f).magnitude <= 0.001f);
    }

    /// <summary>
    /// The constant hash puts every edge in one bucket. Hashed collections then decide equality
    /// through Equals alone, which is what lets near-equal endpoints match.
    /// </summary>
    public int GetHashCode(Edge obj) {
        return 2;
    }
}

public struct Edge {
    public Vector3 f, s;



    public Edge(Vector3 f, Vector3 s) {
        this.f = f; this.s = s;
    }
}

#endregion
