/*
 * Drives a first-person player. Each frame, Update runs key handling, the interaction raycast,
 * mouse look, walking and held-item sway in that order. LateUpdate then runs a placement-preview
 * mode, and FixedUpdate reports the position to the cell LOD manager. Held items are children of
 * itemholder, and child 0 is the active one; after any inventory change, UpdateItems re-syncs
 * positions, visibility, helper modes and labels. A shared Busied set gates most behaviour, and
 * car entry and exit run as SingleCoroutine sequences that hand control between walking inside a
 * salon and sitting in a seat.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Club.Saves;
using Newtonsoft.Json;
using Debug = UnityEngine.Debug;
using UnityEngine;



/// <summary>
/// With opt-in member serialization, Newtonsoft writes only the fields marked JsonProperty:
/// itemIds, savePos and saveRot.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Player : MonoBehaviour, IBusy, ICarDriver, Club.Saves.ISaveable {
    public AnimationCurve takeCurve, takeCurve2;
    public CharacterController controller;
    public Transform campivot;
    public Camera cam;
    public AudioSource source;
    private GlobalLoader glloader;
    public Animator walkAnim;
    public Busied busier => busloc;
    /// <summary>
    /// Shared busy-state set, exposed as busier. MainMechanics, Raycast, Looking, Walking and
    /// SmoothItem each check a different subset of its flags before acting.
    /// </summary>
    private Busied busloc = new Busied();
    [JsonProperty]
    private List<ushort> itemIds = new List<ushort>();
    Save.Saver m_saver;
    public Save.Saver saver => m_saver;

    [JsonProperty]
    private Vector3 savePos;
    [JsonProperty]
    private Vector3 saveRot;

    /// <summary>
    /// Pooled transform obtained in Awake from the spawn position and handed back to the loader in
    /// Start. OnLoaded uses it as the fallback spot.
    /// </summary>
    private DynamicTransform awakePos;

    public Transform leftholder;
    /// <summary>
    /// Rest local position of leftholder, captured in Start. SmoothItem adds its sway offset to
    /// this each frame.
    /// </summary>
    private Vector3 lfthstpos;

    public Transform itemholder;
    /// <summary>
    /// Rest local position of itemholder, captured in Start and used as the base for the sway
    /// offset.
    /// </summary>
    private Vector3 itmhstpos;

    private CarInner cr;
    private Stats humanstats;

    private CellLODManager clLodManager;

    public GameObject inst;

    public void PlaySound(AudioClip clip) {
        PlaySound(clip, 0.5f);
    }
    public void PlaySound(AudioClip clip, float volume) {
        source.PlayOneShot(clip, volume);
    }

    void OnFirstLaunch() {
    }
    /// <summary>
    /// The controller is disabled around the teleport because an enabled CharacterController would
    /// override a direct transform.position change. Pitch and roll are zeroed so the body keeps
    /// only its yaw. A saved height below -20 falls back to the spawn transform.
    /// </summary>
    void OnLoaded() {
        controller.enabled = false;
        transform.position = savePos;
        saveRot.x = 0;
        saveRot.z = 0;
        transform.eulerAngles = saveRot;
        if (transform.position.y < -20) transform.position = awakePos.position;
        controller.enabled = true;
        // Ten units later, a question dialog is offered. OpenDialog returns null when a dialog is
        // already open, and the ?. then skips it. The last callback moves the player to the first
        // club, again with the controller off.
        Utils.LateStart(10, () => {
            var dialog = Sing<Player>.get.OpenDialog<AskDialog>(this, this);
            dialog?.Open(Language.ReadSentence(7211, true), null, () => {
                controller.enabled = false;
                transform.position = MyClub.GetClubs()[0].transform.position;
                controller.enabled = true;
            });
        });
    }

    /// <summary>
    /// Captures position and rotation, then rebuilds itemIds from each held child's Save code. It
    /// walks from the last child down to child 0.
    /// </summary>
    void OnSave() {
        savePos = transform.position;
        saveRot = transform.eulerAngles;
        itemIds.Clear();
        for (int i = itemholder.childCount - 1; i >= 0; i--) {
            itemIds.Add(itemholder.GetChild(i).GetComponent<Save>().code);
        }
    }

    /// <summary>
    /// Waits three units of LateStart so that every saved object exists. It then looks up each
    /// stored code through the SaveManager and makes the item take itself again with FastTake,
    /// followed by OnRaycast(0).
    /// </summary>
    void OnAllLoaded() {
        Utils.LateStart(3, () => {
            var saver = Sing<SaveManager>.get;
            for (int i = 0; i < itemIds.Count; i++) {
                var item = saver.GetObjectByIdCode(itemIds[i]).GetComponent<Item>();
                item.FastTake();
                item.OnRaycast(0);
            }
        });
    }

    /// <summary>
    /// Runs before Start, which relies on glloader being set here. The four save events are wired
    /// to this object's handlers through its own Saver.
    /// </summary>
    void Awake()
    {
        glloader = Sing<GlobalLoader>.get;
        awakePos = glloader.GetDynamicTransform(transform.position);
        m_saver = new Save.Saver(this);

        m_saver.OnNewSave += OnFirstLaunch;
        m_saver.OnLoaded += OnLoaded;
        m_saver.OnSave += OnSave;
        m_saver.OnAllLoaded += OnAllLoaded;

        
    }
    
    private int stCullMask;
    /// <summary>
    /// The order here matters. The culling mask is stored before anything can change it, so
    /// ReturnCullMask restores the original. The SingleCoroutines must exist before any car or piss
    /// logic runs. The item-holder rest poses recorded here are what EndAnim and SmoothItem return
    /// to.
    /// </summary>
    void Start() {
        glloader.ReturnDynamicTransform(awakePos);
        Resources.LoadAll("");
        
        stCullMask = cam.cullingMask;

        clLodManager = Sing<CellLODManager>.get;

        
        OutlinFeature.activeCamera = cam;
        GaussianBlur.activeCam = cam;
        Vehicle vehicle = new();
        vehicle.VehicleInit(gameObject);

        humanstats = Sing<Stats>.get;
        OC.Vehicles.currentVehicle = vehicle;


        cr = gameObject.AddComponent<CarInner>();
        cr.Init(this);

        carcorut = new SingleCoroutine(this);
        smoothcorut = new SingleCoroutine(this);
        enterCar = new SingleCoroutine(this);
        pisscorut = new SingleCoroutine(this);

        useGUILayout = false;

        itemholder_anim_stPos = itemholder_anim.transform.localPosition;
        itemholder_anim_stRot = itemholder_anim.transform.localEulerAngles;
        itmhstpos = itemholder.transform.localPosition;
        lfthstpos = leftholder.transform.localPosition;



        // These lines replace whatever source and controller were assigned in the inspector with
        // this object's own components.
        source = GetComponent<AudioSource>();

        CursorData.CheckState();

        controller = GetComponent<CharacterController>();
        // The CharacterController is set not to report collisions with other controllers or
        // rigidbodies touching it. Movement still goes through Move in Walking.
        controller.detectCollisions = false;
    }

    public void SetCullMask(int layermask) {
        cam.cullingMask = layermask;
    }
    /// <summary>
    /// Restores the camera mask captured in Start, undoing any SetCullMask call.
    /// </summary>
    public void ReturnCullMask() {
        cam.cullingMask = stCullMask;
    }


    /// <summary>
    /// Placement-preview mode. While it is on, MainMechanics and Raycast return early, and
    /// LateUpdate drives the preview instead.
    /// </summary>
    private bool putmode = false;
    /// <summary>
    /// Translucent ghost of the held item, used to aim where it will be placed. Because it is a
    /// struct stored in the putter field, calls such as putter.Rotate modify the field in place.
    /// Any local copy would drop those changes.
    /// </summary>
    struct Putter {
        public GameObject target;
        public GameObject obj;
        public MeshFilter filter;
        public MeshRenderer rend;
        public Material mat;
        public Vector3 startrot;
        public Vector3 addrot;

        private float yUp;

        public bool hide;

        /// <summary>
        /// True only when both the preview object and its target item still exist. Destroyed Unity
        /// objects compare equal to null here.
        /// </summary>
        public bool Usable => obj != null & target != null;

        public bool Null => obj == null;

        /// <summary>
        /// With bind on, the point is rotated into a frame where the surface normal points up,
        /// snapped on x and z to a bindstep grid, and rotated back. With the normal straight up,
        /// (1.234, 0.5, 2.017) becomes (24.68, 10, 40.34) after scaling by 20. It rounds to (25,
        /// 10, 40) and returns as (1.25, 0.5, 2.0). The result is lifted by the item's yUp.
        /// </summary>
        public void SetPos(Vector3 pos, bool bind, Vector3 normal) {
            if (bind) {
                var rotation = Quaternion.FromToRotation(normal, Vector3.up);
                pos = rotation * pos;
                pos *= (1 / bindstep);
                pos = new Vector3(Mathf.RoundToInt(pos.x), pos.y, Mathf.RoundToInt(pos.z));
                pos /= (1 / bindstep);
                pos = Quaternion.Inverse(rotation) * pos;
            }
            obj.transform.position = pos + Vector3.up * yUp;
        }

        /// <summary>
        /// Returns a zero vector and an all-zero quaternion when not usable. UpdatePutMode only
        /// calls it after checking Usable.
        /// </summary>
        public void GetPosRot(out Vector3 pos, out Quaternion rot) {
            pos = new Vector3();
            rot = new Quaternion();
            if (!Usable) return;
            pos = obj.transform.position;
            rot = obj.transform.rotation;
        }

        /// <summary>
        /// Starts from the item's put rotation and adds only addrot.x, applied as yaw about world
        /// up. The other components of addrot are never used.
        /// </summary>
        private void UpdateRotate() {
            obj.transform.eulerAngles = startrot;
            obj.transform.Rotate(Vector3.up, addrot.x, Space.World);
        }

        public void Rotate(float delta) {
            addrot.x += delta;
            UpdateRotate();
        }

        /// <summary>
        /// Clears the added yaw, so each time the preview reappears it starts again from the item's
        /// putRot.
        /// </summary>
        public void Hide() {
            obj.SetActive(false);
            hide = true;
            addrot = new Vector3();
            UpdateRotate();
        }

        public void Show() {
            hide = false;
            obj.SetActive(true);
            UpdateRotate();
        }

        /// <summary>
        /// Does nothing when the target is unchanged. Otherwise it copies the target's world scale,
        /// shared mesh and main texture, and feeds the shader rotateIndex and the reciprocal mesh
        /// size. A mesh of 0.2 x 0.1 x 0.4 gives mt = (5, 10, 2.5). The target must carry an Item,
        /// plus a MeshFilter, Collider and MeshRenderer in its children.
        /// </summary>
        public void UpdateTarget(GameObject tg) {
            if (tg != target) {
                target = tg;
                obj.transform.localScale = tg.transform.lossyScale;
                var item = tg.GetComponent<Item>();
                startrot = item.putRot;
                var lmesh = tg.GetComponentInChildren<MeshFilter>(true).sharedMesh;
                filter.sharedMesh = lmesh;
                Bounds msh = lmesh.bounds;
                Bounds coll = tg.GetComponentInChildren<Collider>().bounds;
                yUp = item.yUp;
                mat.SetInt("_index", item.rotateIndex);
                mat.SetVector("mt",new Vector4(1 / msh.size.x, 1 / msh.size.y, 1 / msh.size.z));
                mat.SetColor("_Color", new Color(0.5f, 1f, 1f, 1f));
                mat.mainTexture = tg.GetComponentInChildren<MeshRenderer>(true).sharedMaterial.mainTexture;
                UpdateRotate();
            }
        }

        /// <summary>
        /// Every field is assigned before UpdateTarget is called because a struct constructor must
        /// fully assign the value before using an instance method. Since target starts null,
        /// UpdateTarget always applies the new item.
        /// </summary>
        public Putter(Shader putshader, GameObject tg) {
            obj = new GameObject("putter");
            rend = obj.AddComponent<MeshRenderer>();
            filter = obj.AddComponent<MeshFilter>();
            mat = new Material(putshader);
            rend.sharedMaterial = mat;
            target = null;
            startrot = new Vector3();
            addrot = new Vector3();
            hide = false;
            yUp = 0f;

            UpdateTarget(tg);
            
        }

        /// <summary>
        /// Destroys the preview object and the material created in the constructor. The mesh is the
        /// item's shared mesh, so it is left alone.
        /// </summary>
        public void Destroy_() {
            if (obj != null) GameObject.Destroy(obj);
            if (mat != null) GameObject.Destroy(mat);
        }
    }

    public Shader putshader;
    /// <summary>
    /// bindstep is the snap grid in world units used by SetPos. rotatestep is the yaw in degrees
    /// added per key press while binding.
    /// </summary>
    public static float bindstep = 0.05f;
    public static float rotatestep = 15f;
    private Putter putter;
    /// <summary>
    /// Whether the preview ray hit on the previous frame, so the preview is shown or hidden only
    /// when this changes.
    /// </summary>
    private bool prevht = false;

    private bool bind = false;
    /// <summary>
    /// Stores the snap state and replaces lower label slot 123 with one of two sentence codes,
    /// chosen by the state.
    /// </summary>
    private void PutBind(bool state) {
        bind = state;
        var main = Sing<MainItemDescriptor>.get;
        main.RemoveLowerNoUpdate(123);
        main.SetLowerLabel(123, new ItemDescriptor.Code(bind? 8816 : 8815, "Binding"));
    }

    private void UpdatePutMode() {
        if (!putmode) return;
        if (!putter.Usable) return;
        if (Input.GetKeyDown(Controls.Binding)) PutBind(!bind);
        // The ray reaches 2.7 m, ignores triggers, and only counts surfaces whose normal has an up
        // component above 0.5, meaning less than 60 degrees from level. The single & still
        // evaluates the dot on a miss, but the default hit has a zero normal, so the dot is 0 and
        // the result stays false.
        bool hit = Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit coll, 2.7f, CachedLayers.pushCastLayer1, QueryTriggerInteraction.Ignore) & Vector3.Dot(coll.normal,Vector3.up) > 0.5f;
        if (prevht != hit) {
            if (hit) putter.Show(); else putter.Hide();
        }
        if (hit) {
            putter.SetPos(coll.point, bind, coll.normal);
            // When snapping, rotation moves in discrete 15 degree steps per press. When free, it
            // turns at 120 degrees per second while held, about 2 degrees per frame at 60 fps.
            if (bind) {
                if (Input.GetKeyDown(Controls.RotateLeft)) {
                    putter.Rotate(-rotatestep);
                } else if (Input.GetKeyDown(Controls.RotateRight)) {
                    putter.Rotate(rotatestep);
                }
            } else {
                if (Input.GetKey(Controls.RotateLeft)) {
                    putter.Rotate(Time.smoothDeltaTime * -120);
                } else if (Input.GetKey(Controls.RotateRight)) {
                    putter.Rotate(Time.smoothDeltaTime * 120);
                }
            }
            // The item leaves the inventory only if TeleportTo succeeds. It is unparented before
            // UpdateItems so the next child becomes current, and then put mode closes.
            if (Input.GetMouseButtonDown(0)) {
                var t = putter.target.GetComponent<Item>();
                putter.GetPosRot(out Vector3 pos, out Quaternion rot);
                if (t.TeleportTo(pos, rot, 0.4f)) {
                    RemoveInvItem(putter.target.transform);
                    UpdateItems();
                    DisablePutMod();
                }
            }
        }
        prevht = hit;
    }

    /// <summary>
    /// PutBind(false) refills slot 123 just before it is removed. All four preview label slots are
    /// removed without refreshing, followed by one UpdateLowerLabel. Destroy_ skips null or
    /// destroyed fields, so this also runs when no preview was made.
    /// </summary>
    private void DisablePutMod() {
        putmode = false;
        prevht = false;
        PutBind(false);
        putter.Destroy_();
        var main = Sing<MainItemDescriptor>.get;
        
        main.RemoveLowerNoUpdate(120);
        main.RemoveLowerNoUpdate(121);
        main.RemoveLowerNoUpdate(122);
        main.RemoveLowerNoUpdate(123);
        main.UpdateLowerLabel();

    }

    /// <summary>
    /// putmode is cleared first so that the early returns leave the mode off. The mode needs a held
    /// item that CheckAllow accepts. The preview targets child 0, starts hidden, and has prevht
    /// reset, so the first frame with a valid hit shows it. Snapping starts on.
    /// </summary>
    private void EnablePutMod() {
        putmode = false;
        if (itemholder.childCount <= 0) return;
        if (!CheckAllow()) return;
        PutBind(true);
        MainItemDescriptor main = Sing<MainItemDescriptor>.get;
        prevht = false;
        putmode = true;
        putter = new Putter(putshader, itemholder.GetChild(0).gameObject);
        putter.Hide();
        main.SetLowerNoUpdate(120, new ItemDescriptor.Code(8814, "RotateLeft"));
        main.SetLowerNoUpdate(121, new ItemDescriptor.Code(8813, "RotateRight"));
        main.SetLowerNoUpdate(122, new ItemDescriptor.Code(8817, "PutMode"));
        main.UpdateLowerLabel();
    }

    /// <summary>
    /// The flag is flipped before EnablePutMod runs, and EnablePutMod may set it back to false if
    /// nothing can be placed.
    /// </summary>
    private void PutMode() {
        if (Input.GetKeyDown(Controls.PutMode)) {
            putmode = !putmode;
            if (putmode) {
                EnablePutMod();
            } else DisablePutMod();
        }

        UpdatePutMode();
    }

    /// <summary>
    /// Uses the busy flag that MainMechanics refreshed earlier in this frame's Update.
    /// </summary>
    private void LateUpdate() {
        if (mechanics_busyCached) return;
        PutMode();
    }


    void FixedUpdate() {
        clLodManager.UpdatePlayerPos(transform.position);
    }

    /// <summary>
    /// MainMechanics must run first, since it refreshes mechanics_busyCached, which LateUpdate
    /// reads later in the same frame.
    /// </summary>
    void Update()
    {
        MainMechanics();

        Raycast();

        Looking();

        Walking();

        SmoothItem();
    }

    
    /// <summary>
    /// Running show and hide slides. UpdateItems stops them all before repositioning items, so a
    /// stale slide cannot overwrite the new hand position.
    /// </summary>
    private List<Coroutine> animCoruts = new List<Coroutine>();

    public Animator itemholder_anim;

    [HideInInspector]
    public Vector3 itemholder_anim_stPos, itemholder_anim_stRot;
    /// <summary>
    /// Hands the item-holder animator to a caller. EndAnim resets it, puts back the pose recorded
    /// in Start and disables it again.
    /// </summary>
    public Animator StartAnim() {
        itemholder_anim.enabled = true;
        return itemholder_anim;
    }
    public void EndAnim() {
        itemholder_anim.SetTrigger("reset");
        itemholder_anim.transform.localPosition = itemholder_anim_stPos;
        itemholder_anim.transform.localEulerAngles = itemholder_anim_stRot;
        itemholder_anim.enabled = false;
    }

    /// <summary>
    /// True while a footstep clip's wait is running, so Walking starts at most one footstep
    /// coroutine at a time.
    /// </summary>
    private bool started = false;


    private IEnumerator walkSound(AudioClip clip, float wait) {
        started = true;
        source.PlayOneShot(clip, 0.18f);
        yield return new WaitForSeconds(wait);
        started = false;
    }



    /// <summary>
    /// Keys are the mode tags, and each value says whether that mode is on. GetTag accepts an
    /// object's tag only while its mode is on.
    /// </summary>
    private Dictionary<string, bool> modes = new Dictionary<string, bool>();
    /// <summary>
    /// Unity constructs MonoBehaviours itself. Field initializers run before this body, so modes
    /// already exists when the three mode tags are added, all off.
    /// </summary>
    private Player() {
        modes.Add(Tags.mebel,false);
        modes.Add(Tags.gaech,false);
        modes.Add(Tags.vertka,false);

    }

    public bool AnyMode() {
        bool anyOn = false;
        foreach (var md in modes.Values) {
            anyOn |= md;
        }
        return anyOn;
    }

    private float yJump = 0f;

    /// <summary>
    /// Only the furniture mode has a lower label, in slot 80, added or removed with the state. The
    /// indexer assignment also adds a name that is not yet a key.
    /// </summary>
    void ToggleMode(string name, bool state) {
        if (name == Tags.mebel) {
            if (state) {
                var main = Sing<MainItemDescriptor>.get;
                main.SetLowerLabel(80, new ItemDescriptor.Code(8818, "MebelMode"));
            } else {
                var main = Sing<MainItemDescriptor>.get;
                main.RemoveLowerLabel(80);
            }
        }
        modes[name] = state;
    }

    /// <summary>
    /// True as soon as any tag passes the single-tag check. An empty array gives false.
    /// </summary>
    bool GetTag(string[] tname) {
        for (int i = 0; i < tname.Length; i++) {
            if (GetTag(tname[i])) return true;
        }
        return false;
    }

    /// <summary>
    /// An object counts as tagged if its tag is the "interact" tag, or if it matches a mode that is
    /// currently on. The value anyOn is accumulated but never read.
    /// </summary>
    bool GetTag(string tname) {
        bool tagged = false;
        bool anyOn = false;
        foreach (var md in modes.Keys) {
            anyOn |= modes[md];
            tagged |= tname == md && modes[md];
        }
        tagged |= tname == Tags.interact;
        return tagged;
    }
    bool GetTag(GameObject gm) {
        return GetTag(gm.tag);
    }
    SingleCoroutine pisscorut;

    public AudioClip pissound;
    public AudioClip pissoundend;
    public ParticleSystem pissSystem;
    /// <summary>
    /// Seconds during the current session when the stream missed the toilet layer. Piss resets it
    /// before each start.
    /// </summary>
    private float negativePiss = 0f;
    private float lastpiss = 0f;
    /// <summary>
    /// Runs for at most 5*(1 - toilet) seconds, so toilet 0.4 allows 3 s. Piss refuses above 0.95,
    /// which leaves at least 0.25 s. Each frame a 20-unit ray from the particle system toward its
    /// first child tests the toilet layer. Releasing the key ends early, with the same stop sound
    /// and EndCoroutine as a full run.
    /// </summary>
    private IEnumerator pissing() {
        var seamlessSource = pissSystem.GetComponent<AudioSource>();
        seamlessSource.clip = pissound;
        seamlessSource.loop = true;
        seamlessSource.Play();
        Stats st = Sing<Stats>.get;
        float mytimer = 0f;
        while (mytimer < 5f * (1 - st.toilet)) {
            mytimer += Time.deltaTime;
            var dir = pissSystem.transform.GetChild(0).transform.position - pissSystem.transform.position;
            if (!Physics.Raycast(pissSystem.transform.position,dir,20,1 << LayerMask.NameToLayer("toilet"))) {
                negativePiss += Time.deltaTime;
            }
            if (!Input.GetKey(Controls.Piss)) {
                seamlessSource.Stop();
                seamlessSource.PlayOneShot(pissoundend,0.8f);
               pisscorut.EndCoroutine();
                yield break;
            }
            yield return null;
        }
        seamlessSource.Stop();
        seamlessSource.PlayOneShot(pissoundend, 0.8f);
        pisscorut.EndCoroutine();
    }

    bool pissAchieve = false;
    private void Piss() {
        // Needs the key held, no session running, and at least 0.6 s since the last session ended.
        if (Input.GetKey(Controls.Piss) && !pisscorut.started && Mathf.Abs(Time.time - lastpiss) >= 0.6f) {
            var state = Sing<Stats>.get;
            if (state.toilet > 0.95f) return;
            negativePiss = 0f;
            pissSystem.Play();
            float strectime = Time.time;
            // The callback given with the coroutine awards the achievement once for 0.8 s or more
            // of missed stream. intens is elapsed time over 5 s, clamped, so 3 s gives 0.6. The
            // penalty is half of negativePiss/5 and drops to zero when that ratio is under 0.1.
            // For 1.5 s missed, the ratio is 0.3 and neg is 0.15.
            pisscorut.StartCoroutine(pissing(), () => {
                if (!pissAchieve && negativePiss >= 0.8f) {
                    GlobalLoader.SetAchievement("pee");
                    pissAchieve = true;
                }
                pissSystem.Stop();
                float intens = Mathf.Clamp01((Time.time - strectime) / 5f);
                float sureIntens = (negativePiss / 5f);
                float neg = sureIntens * 0.5f;
                if (sureIntens < 0.1f) neg = 0f;
                state.Replenish(0f, 0f, -neg, intens);
                lastpiss = Time.time;
            });
        }
    }

    private bool mechanics_busyCached = false;

    /// <summary>
    /// Releasing LeftControl restores the field of view even while busy. Pressing it to zoom is
    /// only checked after the busy test. The single | always evaluates the assignment, so
    /// mechanics_busyCached is refreshed even in put mode.
    /// </summary>
    private void MainMechanics() {
        if (Input.GetKeyUp(KeyCode.LeftControl)) {
            cam.fieldOfView = 60f;
        }
        if (putmode | (mechanics_busyCached = busloc.IsBusy(ItemBusy.Phone, ItemBusy.Filling, ItemBusy.Animate, ItemBusy.Driving, ItemBusy.Computer))) return;
        if (Input.GetKeyDown(KeyCode.LeftControl)) {
            cam.fieldOfView = 10f;
        }
        // Casting ends before the mode flips, so the current target gets EndRaycast before its tag
        // acceptance changes.
        if (Input.GetKeyDown(Controls.MebelMode)) {
            EndCasting();
            ToggleMode(Tags.mebel, !modes[Tags.mebel]);
        }
        if (Input.GetKeyDown(Controls.Stats)) {
            // The stats dialog stays up only while the key is held. The registered updater hides
            // it on key release and returns true once it has done so.
            if (Sing<DataShower>.get.ShowLabel<StatsDialog>(humanstats) != null) {
                glloader.Updater(() => {
                    if (Input.GetKeyUp(Controls.Stats)) {
                        Sing<DataShower>.get.HideLabel(humanstats);
                        return true;
                    } else return false;
                });
            }
        }
        Piss();
        Item itm = GetCurrentItem();
        if (Input.anyKeyDown) {
            if (itm != null) {
                // Every key in Controls.allkeys pressed this frame is forwarded to the current
                // item as a command.
                Utils.Modify(Controls.allkeys, x => {
                    if (Input.GetKeyDown(x)) itm.SendCommand(x, this, null);
                });
            }
            // A hit within 2.2 m on a hand-put technic item that has an attachment detaches it,
            // and casting ends so the target is re-evaluated.
            if (Input.GetKeyDown(Controls.MouseHit)) {
                if (PushCast(out RaycastHit hit, 2.2f)) {
                    TechnicItem technic = hit.transform.GetComponent<TechnicItem>();
                    if (technic != null && technic.usedTag == Tags.handput && technic.currentAttachment != null) {
                        technic.DetachItem();
                        EndCasting();
                    }
                }
            }
        }
        if (itm != null) itm.UpdateCommands();
        if (Input.GetKeyDown(Controls.Throw)) {
            if (itemholder.childCount <= 0) return;
            // Launches child 0 from 0.1 m ahead of the holder. The -45 degree pitch turns camera
            // forward 45 degrees upward. Inventory removal happens in the callback the item runs.
            itemholder.GetChild(0).GetComponent<Item>().Throw(itemholder.transform.position + itemholder.transform.forward * 0.1f,
                Quaternion.LookRotation(cam.transform.forward) * Quaternion.Euler(-45f, 0, 0) * Vector3.forward, x => {
                    RemoveInvItem(x.transform);
                    UpdateItems();
                });
        }
    }

    Item lockitem;
    /// <summary>
    /// Marks LockTake busy and slides the current item down out of view. UnlockTake later snaps it
    /// back through UpdateItems.
    /// </summary>
    public void LockTake(Item t) {
        lockitem = t;
        busier.Busy(ItemBusy.LockTake);
        if (itemholder.childCount > 0) HideItem(itemholder.GetChild(0).GetComponent<Item>());
    }

    [Header("Hide/show curve")]
    public AnimationCurve hidecurve;
    /// <summary>
    /// Over 0.4 s the item slides from handPos to 0.6 below the holder along hidecurve, and the
    /// last line pins it exactly there.
    /// </summary>
    private void HideItem(Item t) {
        animCoruts.Add(StartCoroutine(HideCr(0.4f)));
        IEnumerator HideCr(float time) {
            float timer = 0f;
            while (timer < time) {
                timer += Time.deltaTime;
                var delta = timer / time;
                delta = hidecurve.Evaluate(delta);
                t.transform.localPosition = Vector3.Lerp(t.handPos, -Vector3.up * 0.6f, delta);
                yield return null;
            }
            t.transform.localPosition = -Vector3.up * 0.6f;
        }
    }
    /// <summary>
    /// Uses the mirrored curve 1 - hidecurve(1 - t), so showing replays the hide motion backwards
    /// in time. Lerp clamps the overshoot on the final frame.
    /// </summary>
    private void ShowItem(Item t) {
        t.transform.localPosition = -Vector3.up * 0.6f;
        animCoruts.Add(StartCoroutine(ShowCr(0.4f)));
        IEnumerator ShowCr(float time) {
            float timer = 0f;
            while (timer < time) {
                timer += Time.deltaTime;
                var delta = timer/time;
                delta = 1f - hidecurve.Evaluate(1f - delta);
                t.transform.localPosition = Vector3.Lerp(-Vector3.up * 0.6f, t.handPos, delta);
                yield return null;
            }
        }
    }
    /// <summary>
    /// Only the item that locked can unlock. UpdateItems then restores the hidden item's hand
    /// position.
    /// </summary>
    public void UnlockTake(Item t) {
        if (lockitem == t) {
            lockitem = null;
            busier.Free(ItemBusy.LockTake);
            UpdateItems();
        }
    }

    /// <summary>
    /// Refuses when the holder is full, the current item refuses, or the lock item is still locked.
    /// A lock item that is no longer locked is simply cleared. The returned callback parents the
    /// item, puts it at its hand pose and makes it the first sibling so it becomes current.
    /// </summary>
    public bool RequestTake(out Action<Item> result) {
        result = null;
        if (!CheckTake()) return false;
        if (lockitem != null) {
            if (lockitem.isLocked()) return false;
            lockitem = null;
        }
        result = x => {
            RegisterInvItem(x.transform);
            x.transform.localPosition = x.handPos;
            x.transform.localEulerAngles = x.handrot;
            x.transform.SetAsFirstSibling();
            UpdateItems();
        };
        return true;
    }


    public Item GetCurrentItem() {
        if (itemholder.childCount <= 0) return null;
        return itemholder.GetChild(0).GetComponent<Item>();
    }

    public void TransformChanged() {
        if (itemholder.childCount > 0) {
        } else {
            // When the holder is emptied, put mode closes, since it has nothing left to place.
            DisablePutMod();
        }
    }

    /// <summary>
    /// Parenting and the Inventory busy flag are set together here and cleared together in
    /// RemoveInvItem.
    /// </summary>
    void RegisterInvItem(Transform t) {
        t.transform.SetParent(itemholder);
        t.GetComponent<Item>().Busy(ItemBusy.Inventory);
    }
    /// <summary>
    /// The item is returned even when the withdraw is refused. It leaves the inventory only through
    /// the callback that WithDraw runs.
    /// </summary>
    public bool WithdrawItem(out Item item) {
        var itt = GetCurrentItem();
        item = itt;
        if (itt == null) return false;
        return itt.WithDraw(x => {
            RemoveInvItem(x.transform);
            UpdateItems();
        });
    }

    /// <summary>
    /// Unity delays Destroy to the end of the frame, so the item is detached first; otherwise
    /// UpdateItems would still count it as a child.
    /// </summary>
    public void DestroyItem(Transform t) {
        RemoveInvItem(t);
        UpdateItems();
        Destroy(t.gameObject);

    }

    void RemoveInvItem(Transform t) {
        // Passing true keeps the item's world position when it is unparented.
        t.transform.SetParent(null,true);
        t.GetComponent<Item>().Free(ItemBusy.Inventory);
    }

    /// <summary>
    /// Turns off the two tool modes and clears their helper texts. The text keys 14 and 19 match
    /// the item ids used in ActivateHelpers.
    /// </summary>
    public void ClearHelpers() {
        var main = Sing<MainItemDescriptor>.get;


        ToggleMode(Tags.gaech, false);
        main.ClearAdditionalText(14);


        ToggleMode(Tags.vertka, false);
        main.ClearAdditionalText(19);
    }
    /// <summary>
    /// For item id 14 or 19, this turns on the matching tool mode and adds a helper text. The text
    /// shows only on interact-tagged technic items that use that tool and have a positive
    /// parentcode. Other ids add nothing.
    /// </summary>
    public void ActivateHelpers() {
        
        var main = Sing<MainItemDescriptor>.get;
        Item current = GetCurrentItem();
        if (current == null) return;
        switch (current.getId) {
            case 14:
                ToggleMode(Tags.gaech, true);
                main.SetAdditionalText(14, new[]{new ItemDescriptor.Code(8797, "MouseHit")},
                    x => {
                        TechnicItem technic = x.GetComponent<TechnicItem>();
                        return (technic != null) && (x.tag == Tags.interact) && (technic.usedTag == Tags.gaech) && technic.parentcode > 0;
                    });
                break;
            case 19:
                ToggleMode(Tags.vertka, true);
                main.SetAdditionalText(19, new[] { new ItemDescriptor.Code(8797, "MouseHit") },
                    x => {
                        TechnicItem technic = x.GetComponent<TechnicItem>();
                        return (technic != null) && (x.tag == Tags.interact) && (technic.usedTag == Tags.vertka) && technic.parentcode > 0;
                    });
                break;
        }
    }

    /// <summary>
    /// Rebuilds the held-item view. It stops slides, clears helpers, retargets any preview to child
    /// 0, puts child 0 at its hand position, and hides the other children at the same spot. A child
    /// 0 that was inactive is activated and slides in from below. Helpers and labels are then set
    /// again.
    /// </summary>
    void UpdateItems() {
        if (itemholder == null) return;
        foreach (var itm in animCoruts) {
            if (itm != null) StopCoroutine(itm);
        }
        animCoruts.Clear();
          
        var main = Sing<MainItemDescriptor>.get;
        ClearHelpers();
        int child = itemholder.childCount;
        if (child <= 0) {
            main.UpdateLabel();
        } else {
            var itm = itemholder.GetChild(0).GetComponent<Item>();
            if (putmode & !putter.Null) putter.UpdateTarget(itm.gameObject);
            itm.transform.localPosition = itm.handPos;


            for (int i = 1; i < child; i++) {
                var ttrans = itemholder.GetChild(i);
                if (ttrans.gameObject.activeInHierarchy) ttrans.gameObject.SetActive(false);
                ttrans.localPosition = itm.handPos;
            }



            if (!itm.gameObject.activeInHierarchy) {
                itm.gameObject.SetActive(true);
                ShowItem(itm);
            }

            ActivateHelpers();

            main.UpdateLabel();
        }
    }

    /// <summary>
    /// maxitems caps the holder, so five children refuse any new take. Below the cap, the current
    /// item decides.
    /// </summary>
    bool CheckTake() {
        if (itemholder.childCount >= maxitems) return false;
        else if (itemholder.childCount > 0) {
            return GetCurrentItem().AllowTakeNewItem();
        } else return true;
    }

    public Vector3 GetCameraFocusPosition(float length) {
        return cam.transform.position + cam.transform.forward * length;
    }

    /// <summary>
    /// Same check as CheckTake without the item cap. EnablePutMod uses it.
    /// </summary>
    bool CheckAllow() {
        if (itemholder.childCount > 0) {
            return GetCurrentItem().AllowTakeNewItem();
        } else return true;
    }

    /// <summary>
    /// Marks Computer busy and disables the player camera, returning it to the caller. ReturnView
    /// undoes both.
    /// </summary>
    public Camera ChangeView() {
        busier.Busy(ItemBusy.Computer);
        cam.enabled = false;
        return cam;
    }
    public void ReturnView() {
        busier.Free(ItemBusy.Computer);
        cam.enabled = true;
    }
    Transform prevCaster;
    /// <summary>
    /// Ends every caster on the last target with distance 0 and forgets it, so Raycast treats the
    /// next hit as new and calls StartRaycast again.
    /// </summary>
    public void EndCasting() {
        if (prevCaster != null) {
            Utils.Modify(prevCaster.GetComponents<Raycast>(), x => x.EndRaycast(0f));
            prevCaster = null;
        }
    }

    public static int normalCastLayer => -131077;

    /// <summary>
    /// Camera-forward ray on pushCastLayer1. The overloads differ only in distance, defaulting to 6
    /// m, or in taking an explicit layer mask.
    /// </summary>
    public bool PushCast(out RaycastHit hit, float distance) {
        return Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, distance, CachedLayers.pushCastLayer1);
    }

    public bool PushCast(out RaycastHit hit) {
        return Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, 6f,
            CachedLayers.pushCastLayer1);
    }
    public bool PushCast(out RaycastHit hit, int layer, float distance = 6) {
        return Physics.Raycast(cam.transform.position, cam.transform.forward, out hit, distance, layer);
    }
    
    Raycast[] currCaster;
    /// <summary>
    /// Runs the Raycast component lifecycle on whatever the camera looks at within 6 m.
    /// StartRaycast fires when a new transform is hit and DuringCast fires every frame. OnRaycast
    /// fires on Interact, and EndRaycast fires when the target changes or a component's tags stop
    /// matching. Only components whose manualtags pass GetTag are started or driven.
    /// </summary>
    private void Raycast() {
        if (putmode || busloc.IsBusy(ItemBusy.Phone, ItemBusy.MoveLock, ItemBusy.Filling, ItemBusy.Dialog, ItemBusy.Computer)) {
            EndCasting();
            return;
        }
        Transform currTrans = null;
        // Shift binds tighter than |, so the mask is the complement of the piece layer bit plus
        // the bits 4 and 131072, and every other layer can be hit.
        if (Physics.Raycast(cam.transform.position, cam.transform.forward, out RaycastHit hit, 6f, ~(1<<LayerMask.NameToLayer("piece") | 4 | 131072))) {
            currTrans = hit.transform;
            
            if (prevCaster != hit.transform) {
                currCaster = hit.transform.GetComponents<Raycast>(); 
                
                var add = new bool[currCaster.Length];
                for (int i = 0; i < add.Length; i++) {
                    add[i] = GetTag(currCaster[i].manualtags);
                }
                Utils.Modify(currCaster, (x, y) => {
                    if (add[y]) x.StartRaycast(hit.distance);
                });
            }

            // Tag acceptance is recomputed every frame, because mode toggles can change it while
            // the same object stays under the crosshair.
            var casters = new bool[currCaster.Length];
            for (int i = 0; i < casters.Length; i++) {
                casters[i] = GetTag(currCaster[i].manualtags);
            }

            for (int i = 0; i < currCaster.Length; i++) {
                if (casters[i]) currCaster[i].DuringCast(hit.distance);
            }


            if (Input.GetKeyDown(Controls.Interact)) {
                for (int i = 0; i < currCaster.Length; i++) {

                    if (casters[i]) currCaster[i].OnRaycast(hit.distance);

                }
            }
        }
        // On a miss the hit is default, so hit.transform is null and every caster on the previous
        // target ends with distance 0. On the same target, only components whose tags no longer
        // pass are ended.
        if (prevCaster != null) {
            if (prevCaster != hit.transform) {
                var caster = prevCaster.GetComponents<Raycast>();
                for (int i = 0; i < caster.Length; i++) {
                    caster[i].EndRaycast(hit.distance);
                }

            } else {
                var caster = prevCaster.GetComponents<Raycast>();
                for (int i = 0; i < caster.Length; i++) {
                    if (!GetTag(caster[i].manualtags)) caster[i].EndRaycast(hit.distance);
                }
            }
        }
        prevCaster = currTrans;
        return;
    }

    public static float MouseAxisX {
        get {
            // A setting of 0 gives a factor of (1-0)*2-1 = 1, and a setting of 1 gives -1,
            // flipping the axis.
            return ((1 - Controls.invertMouseX) * 2 - 1) * Input.GetAxis("Mouse X");
        }
    }
    public static float MouseAxisY {
        get {
            return ((1 - Controls.invertMouseY) * 2 - 1) * Input.GetAxis("Mouse Y");
        }
    }

    float lerpX, lerpY;
    /// <summary>
    /// Eases both holders toward an offset driven by mouse movement, about 17% of the way per frame
    /// at 60 fps. When busy, the target becomes zero, so the sway settles back to the rest pose.
    /// Vertical mouse motion moves the holders up, and horizontal motion moves them sideways and
    /// rolls them.
    /// </summary>
    void SmoothItem() {
        float factor = 1;
        if (busloc.IsBusy(ItemBusy.Phone, ItemBusy.Computer,ItemBusy.Salon, ItemBusy.Filling, ItemBusy.Dialog)) factor = 0;

        lerpX = Mathf.Lerp(lerpX, -MouseAxisY * factor, Time.smoothDeltaTime * 10);
        lerpY = Mathf.Lerp(lerpY, -MouseAxisX * factor, Time.smoothDeltaTime * 10);


        Vector3 vp = (Vector3.up * lerpX * 0.1f + Vector3.right * lerpY * 0.05f);
        itemholder.transform.localPosition = itmhstpos + vp;
        itemholder.transform.localEulerAngles = new Vector3(0, 0, lerpY * 6);
        leftholder.transform.localPosition = lfthstpos + vp;
        leftholder.transform.localEulerAngles = new Vector3(0, 0, lerpY * 5);
    }



    /// <summary>
    /// Seconds between footstep sounds. The walk animation speed is 1/0.65, about 1.54, while
    /// walking, and a fixed 1.125 while running.
    /// </summary>
    public const float walkdelay = 0.65f;
    public const float rundelay = 0.32f;

    public const int maxitems = 5;
    Vector2 prevpos = new Vector2();
    private Surface prevHit;
    void Walking() {
        Vector3 movedir = new Vector3();

        // Horizontal distance moved since the last frame. Moving 0.05 in a 0.0167 s frame gives 3
        // units per second, above the 1.2 threshold for the walk animation and footsteps.
        Vector2 dist = new Vector2(transform.position.x, transform.position.z) - prevpos;

        prevpos = new Vector2(transform.position.x, transform.position.z);

        bool grounded = controller.isGrounded;


        bool walk = !busloc.IsBusy(ItemBusy.Phone, ItemBusy.Computer, ItemBusy.Salon, ItemBusy.Driving, ItemBusy.Filling, ItemBusy.Dialog);
        // While busy, input is multiplied by zero, but gravity below still moves the controller.
        float speedup = walk? 1 : 0;


        bool dsWalk = grounded && (dist.magnitude / Time.smoothDeltaTime) > 1.2f && walk;
        walkAnim.SetBool("walk", dsWalk);
        walkAnim.SetFloat("speed", 1f / walkdelay);
        bool horHeld = Input.GetButton("Horizontal");
        bool vertHeld = Input.GetButton("Vertical");
        float hor = Input.GetAxis("Horizontal") * speedup;
        float vert = Input.GetAxis("Vertical") * speedup;
        float horSign = Mathf.Abs(hor);
        float vertSign = Mathf.Abs(vert);

        SurfaceType currStep = SurfaceType.Stone;

        if (!Input.GetKey(Controls.Run)) {
            movedir.x = hor;
            movedir.z = vert;
            movedir = Vector3.ClampMagnitude(movedir, 1);
            if (dsWalk) {

                // The Surface of the ground is cached and looked up again only when the ground
                // transform changes. Ground without a Surface leaves prevHit null, so footsteps
                // use the Stone clip.
                if (Physics.Raycast(transform.position, -Vector3.up, out RaycastHit prehit, 3f, CachedLayers.pushCastLayer1)) {
                    if (prevHit == null || prehit.transform != prevHit.transform) {
                        prevHit = null;
                        if (prehit.transform.GetComponent<Surface>() != null) prevHit = prehit.transform.GetComponent<Surface>();
                    }
                }

                if (prevHit != null) currStep = prevHit.surface;

                if (!started) StartCoroutine(walkSound(glloader.GetClip(currStep), walkdelay));
               
            }
            // Walking speed is 3 units per second, and the Run key doubles it to 6.
            movedir *= 3f;
        } else {
            movedir.x = hor;
            movedir.z = vert;
            movedir = Vector3.ClampMagnitude(movedir, 1);
            if (dsWalk) {
                walkAnim.SetFloat("speed", 1.125f);
                if (Physics.Raycast(transform.position, -Vector3.up, out RaycastHit prehit, 3f)) {
                    if (prevHit == null || prehit.transform != prevHit.transform) {
                        prevHit = null;
                        if (prehit.transform.GetComponent<Surface>() != null) prevHit = prehit.transform.GetComponent<Surface>();
                    }
                }

                if (prevHit != null) currStep = prevHit.surface;

                if (!started) StartCoroutine(walkSound(glloader.GetClip(currStep), rundelay));
            }
            movedir *= 6f;
            
        }
        
        // yJump is the vertical displacement applied this frame. Grounded frames hold it at -0.01
        // to keep the controller pressing down, and a jump sets it to 0.03. At 60 fps it loses
        // about 0.0022 per frame, so the rise lasts about 14 frames.
        yJump -= 0.13f * TrueTime.deltaTime;
        if (grounded) {
            yJump = -0.01f;
            
            if (Input.GetKeyDown(Controls.Jump) & walk) yJump = 0.03f;
        }




        // Input is rotated into the body's facing and scaled by frame time. The stats get this
        // horizontal step before the vertical part is set, so yJump is not scaled by time.
        movedir = transform.rotation * movedir;

        movedir *= Time.smoothDeltaTime;

        if (dsWalk) humanstats.OvercomePath(movedir);


        movedir.y = yJump;

        controller.Move(movedir);
    }

    public static Vector2 GetMouseAxis => new Vector2(MouseAxisX, MouseAxisY);

    /// <summary>
    /// Lets outside code steer the camera pivot and body. An intensity of 0 means the usual
    /// mouse-look step is passed.
    /// </summary>
    public void CustomLook(Action<Transform, Transform, float> act, float intensity = 0) {
        act(campivot, transform, intensity != 0 ? intensity : Time.smoothDeltaTime * Controls.sensitivity * 800);
    }
    /// <summary>
    /// Setting this skips one frame of look input. Looking reads it, uses a time of 0 and clears
    /// it.
    /// </summary>
    public static bool freezed = false;

    /// <summary>
    /// Pitch is applied to the camera pivot, clamped to -75..85 degrees, and yaw is applied to the
    /// body. Both are scaled by delta time, sensitivity and 800.
    /// </summary>
    void Looking() {
        if (busloc.IsBusy(ItemBusy.Phone,ItemBusy.Driving, ItemBusy.Filling, ItemBusy.Dialog,ItemBusy.Computer)) return;


        Vector2 select = GetMouseAxis;

        float dTime = TrueTime.deltaTime;
        if (freezed) dTime = 0;

        freezed = false;

        Vector3 ctmp = Utils.eulerRotation(campivot.transform.localRotation);
        ctmp.x -= select.y * dTime * Controls.sensitivity * 800;
        ctmp.x = Mathf.Clamp(ctmp.x, -75, 85);
        campivot.transform.localEulerAngles = ctmp;


        ctmp = Utils.eulerRotation(transform.localRotation);
        ctmp.y += select.x * dTime * Controls.sensitivity * 800;
        transform.localEulerAngles = ctmp;
    }

    private SingleCoroutine carcorut;

    /// <summary>
    /// Walking inside a car salon while parented to it. For the first 0.4 s, the player blends
    /// along inCurve from the entry point, kept in salon space so it follows a moving car, toward
    /// the position salon.Move proposes. After that, each frame applies salon.Move, and a zero
    /// result is read as no move. The loop stops once carcorut no longer reports started.
    /// </summary>
    private IEnumerator incar(CarSalon salon) {
        yield return null;
        float timer = 0f;
        var stpos = salon.transform.InverseTransformPoint(transform.position);
        var potential = transform.position;
        transform.localEulerAngles = new Vector3(0, transform.localEulerAngles.y, 0);
        
        while(timer < 0.4f) {
            if (!carcorut.started) yield break;
            var delta = timer / 0.4f;
            var move = salon.Move(this,potential, wDirection);
            potential = salon.transform.TransformPoint(move);
            if (move != default) transform.position = Vector3.Lerp(salon.transform.TransformPoint(stpos), potential, salon.inCurve.Evaluate(delta));

            timer += Time.deltaTime;
            yield return null;
        }
        while (true) {
            if (!carcorut.started) yield break;
            var move = salon.Move(this, transform.position, wDirection);
            if (move != default) transform.position = salon.transform.TransformPoint(move);
            // A successful EnterSeat hands control to inseat, marks Driving, snaps to the seat and
            // ends this coroutine.
            if (Input.GetKeyDown(Controls.EnterCar)) {
                if (salon.EnterSeat(this)) {
                    enterCar.StartCoroutine(inseat(salon));
                    busier.Busy(ItemBusy.Driving);
                    transform.position = salon.enterSeat.transform.position;
                    carcorut.EndCoroutine();
                    yield break;
                }
            }
            yield return null;
        }
    }

    private SingleCoroutine enterCar;
    /// <summary>
    /// Seated free look, clamped to ±70 degrees pitch and ±170 degrees yaw. The timer starts at 3,
    /// so the camera eases back to straight ahead at once. Each mouse move resets it, and the
    /// recentre begins 3 s later and completes 0.5 s after that, since t = (timer-3)*2. Body
    /// position eases toward the seat plus the car's inertia.
    /// </summary>
    private IEnumerator inseat(CarSalon salon) {
        yield return null;
        var stpos = transform.localPosition;
        var lastmaxis = GetMouseAxis;
        float timer = 3;
        campivot.transform.localRotation = Quaternion.LookRotation(salon.transform.InverseTransformDirection(campivot.transform.forward));
        transform.localEulerAngles = new Vector3();
        var camlc = Utils.eulerRotation(campivot.transform.localRotation);
        var strot = campivot.transform.localRotation;
        camlc.z = 0;
        while (true) {
            var maxis = GetMouseAxis;
            if (maxis != lastmaxis) {
                camlc.x += Time.deltaTime * 800 * Controls.sensitivity * -maxis.y;
                camlc.y += Time.deltaTime * 800 * Controls.sensitivity * maxis.x;
                camlc.x = Mathf.Clamp(camlc.x, -70, 70);
                camlc.y = Mathf.Clamp(camlc.y, -170, 170);
                campivot.transform.localEulerAngles = camlc;
                strot = campivot.transform.localRotation;
                timer = 0;
            }

            if (timer > 3) {
                campivot.transform.localRotation = Quaternion.Lerp(strot, Quaternion.Euler(0, 0, 0), (timer - 3) * 2);
                camlc = Utils.eulerRotation(campivot.transform.localRotation);
                camlc.z = 0;
            }


            var clocpos = transform.localPosition;
            transform.localPosition = Mathf.Lerp(clocpos.y, stpos.y + salon.car.inertia.y, Time.deltaTime) * Vector3.up + Mathf.Lerp(clocpos.x, stpos.x + salon.car.inertia.x, Time.deltaTime) * Vector3.right + Mathf.Lerp(clocpos.z, stpos.z + salon.car.inertia.z, Time.deltaTime) * Vector3.forward;


            // On a successful RejectSeat, the pivot's yaw moves onto the body so the view does not
            // jump, Driving is freed, and control goes back to incar.
            if (Input.GetKeyDown(Controls.EnterCar)) {
                if (salon.RejectSeat(this)) {
                    busier.Free(ItemBusy.Driving);
                    Vector3 ro = Utils.eulerRotation(campivot.transform.localRotation);
                    transform.localEulerAngles = new Vector3(0, ro.y, 0);
                    campivot.transform.localEulerAngles = new Vector3(ro.x, 0, 0);
                    carcorut.StartCoroutine(incar(salon));
                    enterCar.EndCoroutine();
                    yield break;
                }
            }
            timer += Time.deltaTime;
            lastmaxis = GetMouseAxis;
            yield return null;
        }
    }
    
    /// <summary>
    /// Exit from the salon. Over `time` the player moves along outCurve from its salon-space start
    /// to the exit position. Salon busy is then freed, the player is unparented, the controller is
    /// re-enabled, and pitch and roll are zeroed.
    /// </summary>
    private IEnumerator smoothFrom(float time, CarSalon salon, CarEntrance entrance) {
        yield return null;
        float tmer = 0f;
        var stpos = salon.transform.InverseTransformPoint(transform.position);
        while (tmer < time) {
            if (!smoothcorut.started) yield break;
            tmer += Time.deltaTime;
            var delta = tmer / time;
            transform.position = Vector3.Lerp(salon.transform.TransformPoint(stpos),
                salon.GetPosition(controller.height, controller.center, entrance.exitPoint.position), salon.outCurve.Evaluate(delta));
            yield return null;
        }        
        transform.position = salon.GetPosition(controller.height, controller.center, entrance.exitPoint.position);
        busier.Free(ItemBusy.Salon);
        transform.parent = null;

        controller.enabled = true;
        var locrot = transform.localEulerAngles;
        locrot.x = 0;
        locrot.z = 0;
        transform.localEulerAngles = locrot;

        transform.position = salon.GetPosition(controller.height, controller.center, entrance.exitPoint.position);
        smoothcorut.EndCoroutine();
    }

    public Transform self {
        get {
            return transform;
        }
    }

    /// <summary>
    /// World-space movement input, clamped to length 1. salon.Move uses it to walk the player
    /// inside the car.
    /// </summary>
    public Vector3 wDirection => transform.rotation * Vector3.ClampMagnitude(new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical")), 1);

    private SingleCoroutine smoothcorut;
    /// <summary>
    /// Ignored while already in a salon or seat, or while an exit is running. The controller is
    /// disabled because the player is then moved by transform while parented to the salon.
    /// </summary>
    public void EnterCar(CarSalon salon, CarEntrance entrance) {
        if (busier.IsBusy(ItemBusy.Salon,ItemBusy.Driving)) return;
        if (smoothcorut.started) return;
        carcorut.Reset();
        busier.Busy(ItemBusy.Salon);
        controller.enabled = false;
        transform.parent = salon.transform;
        carcorut.StartCoroutine(incar(salon));
    }

    /// <summary>
    /// Salon stays busy while seated, since only smoothFrom frees it. Resetting carcorut makes
    /// incar stop on its next frame.
    /// </summary>
    public void RejectCar(CarSalon salon, CarEntrance entrance) {
        if (!busier.IsBusy(ItemBusy.Salon)) return;
        if (smoothcorut.started) return;
        carcorut.Reset();
        smoothcorut.StartCoroutine(smoothFrom(0.3f,salon,entrance));
    }

    /// <summary>
    /// Only one dialog at a time. It returns null when one is open or the label cannot be shown.
    /// The dialog gets a close callback bound to obj. Blur, the cursor lock and the cursor fade are
    /// applied here and undone in the same order by CloseDialog.
    /// </summary>
    public T OpenDialog<T>(UnityEngine.Object obj, object data) where T : PlayerDialog {
        if (busier.IsBusy(ItemBusy.Dialog)) return null;
        var typed = Sing<DataShower>.get.ShowLabel<T>(obj);
        if (typed == null) return null;
        busier.Busy(ItemBusy.Dialog);
        GaussianBlur.SetIntensity(1f, 0.25f);
        typed.Init(() => CloseDialog(obj), data);

        
        typed.LoadData(data);
        CursorData.Busy("dialog");
        Utils.LateStart(1, () => Sing<MainItemDescriptor>.get.cursor.Fade(CursorType.Empty, 0.25f));
        return typed;
    }

    private void CloseDialog(UnityEngine.Object obj) {
        busier.Free(ItemBusy.Dialog);
        GaussianBlur.SetIntensity(0f, 0.25f);
        Sing<DataShower>.get.HideLabel(obj);
        CursorData.Free("dialog");
        Sing<MainItemDescriptor>.get.cursor.Fade(CursorType.Default, 0.25f);
    }

    /// <summary>
    /// Read-only view of the player's furniture mode, put mode and current item for outside code.
    /// </summary>
    public struct EducatorData {
        Player pl;
        public EducatorData(Player pl) {
            this.pl = pl;
        }
        public bool mebelMode => pl.GetTag(Tags.mebel);
        public bool putmode => pl.putmode;
        public Item currentItem => pl.GetCurrentItem();

    }
}
