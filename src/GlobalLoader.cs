/*
 * Shared scene hub: it runs Escape-key handling, per-frame and once-per-second callbacks, deferred
 * actions, item prefab lookup, footstep clip choice and a pool of DynamicTransform objects. Awake
 * builds the item table, the pool, a shared descriptor mesh and wall-trim UV data. Start bakes an
 * icon atlas for every IbaySold resource once per process, wires the exit menu to Escape and
 * schedules autosave. Update dispatches Escape, LateUpdate runs Updater callbacks and then drains
 * LateAct actions, and FixedUpdate drives second ticks, screen-size notices and pool reclamation.
 * Only the JsonProperty fields are written to saves.
 */
using Club.Saves;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

[JsonObject(MemberSerialization.OptIn)]
public class GlobalLoader : MonoBehaviour , ISaveable {
    /// <summary>
    /// True while a fade is queued through LateAct, so several ShowPriceShower calls in one frame
    /// produce a single fade that uses the last requested state.
    /// </summary>
    bool pricer_update = false;
    /// <summary>
    /// Created in Start around this component; it runs the price Fade coroutine.
    /// </summary>
    SingleCoroutine priceCoruter;
    [SerializeField] Text priceShower;
    /// <summary>
    /// The CanvasGroup on priceShower's parent, found in Start; Fade animates its alpha.
    /// </summary>
    CanvasGroup priceGroup;
    /// <summary>
    /// The 2048x2048 atlas target Draw paints icon cells into; it is non-null only while Start
    /// bakes the atlas.
    /// </summary>
    [NonSerialized] public static RenderTexture ibayImage;

    /// <summary>
    /// Visibility asked for by the most recent ShowPriceShower call; the queued fade reads it when
    /// it runs.
    /// </summary>
    private bool pricer_showState;
    /// <summary>
    /// Id of the caller that last showed a price; a hide request from any other id is ignored.
    /// </summary>
    private int pricer_openid;

    #region Escapers

    bool escapeUsed = false;
    /// <summary>
    /// Kept sorted by descending order, so handlers with a higher order are served first on Escape.
    /// </summary>
    List<Escape> escapers = new List<Escape>();

    /// <summary>
    /// Shows or hides the price label for caller id. Example: caller 5 shows a price, then caller 7
    /// asks to hide it; 7 differs from pricer_openid 5, so the label stays until 5 hides it.
    /// </summary>
    public void ShowPriceShower(int price,bool state,int id) {
        if (!state & id != pricer_openid) return;

        pricer_showState = state;
        if (state) {
            pricer_openid = id;
            priceShower.text = price + Money.currency;
        }

        if (pricer_update) return;
        pricer_update = true;
        // Deferred to the next LateUpdate so only the final state of the frame is faded to;
        // activation comes first so a fade-in is visible, and Fade deactivates the group after
        // fading to 0.
        LateAct(() => {
            if (pricer_showState) {
                priceGroup.gameObject.SetActive(true);
            }
            priceCoruter.StartCoroutine(Fade(0.2f,pricer_showState?1:0));
            pricer_update = false;
        },0);
    }

    /// <summary>
    /// Registers an Escape handler for obj; a second registration for the same obj is ignored, even
    /// with a different handler. active gates the handler, and throughall lets it run after a
    /// higher-order handler has already run.
    /// </summary>
    public void WantEscape(UnityEngine.Object obj,Action onescape,Func<bool> active,bool throughall = false,int order = 0) {
        if (escapers.FindIndex(x => x.obj == obj) != -1) return;
        var esc = new Escape() {
            obj = obj,
            active = active,
            throughall = throughall,
            onescape = onescape,
            order = order
        };

        // Counts leading entries with a strictly greater order. Example: orders [0, -1, -2] and
        // new order -1 give index 1, so the result is [0, -1 new, -1, -2]; among equal orders the
        // newest is served first.
        var daniOrder = 0;
        for (int i = 0; i < escapers.Count; i++) {
            if(order < escapers[i].order) {
                daniOrder += 1;
            } else
                break;
        }

        escapers.Insert(daniOrder, esc);
    }

    /// <summary>
    /// Removes obj's handler. On the way it drops entries whose object has been destroyed, but only
    /// those before the match; an obj that isn't registered only causes that pruning.
    /// </summary>
    public void LeftEscape(UnityEngine.Object obj) {
        var daniElm = -1;
        for (int i = 0; i < escapers.Count; i++) {
            if(escapers[i].obj == null) {
                escapers.RemoveAt(i);
                --i;
            } else if(escapers[i].obj == obj) {
                daniElm = i;
                break;
            }
        }
        if(daniElm != -1) {
            escapers.RemoveAt(daniElm);
        }
    }

    /// <summary>
    /// On the frame Escape goes down, walks handlers in order and drops entries whose object was
    /// destroyed. thr turns true once any handler runs, and from then on only throughall handlers
    /// still run.
    /// </summary>
    void ServeEscape() {
        if (Input.GetKeyDown(KeyCode.Escape)) {
            var thr = false;
            for (int i = 0; i < escapers.Count; i++) {
                if(escapers[i].obj == null) {
                    escapers.RemoveAt(i);
                    --i;
                } else
                    thr |= escapers[i].Serve(thr);
            }
        }
    }

    #endregion

    /// <summary>
    /// Seconds of fixed time since the pool was last scanned for expired transforms; FixedUpdate
    /// scans every 2 seconds.
    /// </summary>
    float ttm = 0;

    #region Dynamic Transforms

    /// <summary>
    /// Seconds, compared with Time.time, after which a checked-out DynamicTransform is taken back
    /// by FixedUpdate.
    /// </summary>
    const float DynTwaitingTime = 450;

    /// <summary>
    /// Free DynamicTransform objects, 30 after InitTransforms; the pool never grows.
    /// </summary>
    Stack<DynamicTransform> dynamicTransform;
    /// <summary>
    /// Checked-out transforms paired with the Time.time at which each was handed out.
    /// </summary>
    public List<Tuple<DynamicTransform,float>> usedDynamicTransforms;

    /// <summary>
    /// Returns null once all 30 are out. The entry is recorded from Peek before Pop, so it holds
    /// the same object that is returned.
    /// </summary>
    public DynamicTransform GetDynamicTransform(Vector3 position) {
        if (dynamicTransform.Count == 0) return null;
        usedDynamicTransforms.Add(new Tuple<DynamicTransform, float>(dynamicTransform.Peek(), Time.time));
        var t = dynamicTransform.Pop();
        t.position = position;
        return t;
    }

    /// <summary>
    /// t must still be checked out: FindIndex returns -1 otherwise, and RemoveAt(-1) throws after t
    /// has already been pushed.
    /// </summary>
    public void ReturnDynamicTransform(DynamicTransform t) {
        dynamicTransform.Push(t);
        usedDynamicTransforms.RemoveAt(usedDynamicTransforms.FindIndex(x => x.Item1 == t));
    }

    void InitTransforms() {
        usedDynamicTransforms = new List<Tuple<DynamicTransform, float>>();
        dynamicTransform = new Stack<DynamicTransform>();
        for (int i = 0; i < 30; i++) {
            var t = new DynamicTransform();
            dynamicTransform.Push(t);
        }
    }
    #endregion

    #region Items

    [Header("Items")]
    [SerializeField] Item[] t_items;
    /// <summary>
    /// Item prefabs keyed by getId, filled in Awake from the Items resources.
    /// </summary>
    Dictionary<int, Item> items;

    /// <summary>
    /// Returns the prefab itself, or null for an unknown id.
    /// </summary>
    public Item GetItem(int id) {
        if (!items.ContainsKey(id)) return null;
        return items[id];
    }

    public Item CreateItem(int id) {
        if (!items.ContainsKey(id)) return null;
        // Instantiates a copy of the prefab's whole GameObject; null for an unknown id.
        return Instantiate(items[id].gameObject).GetComponent<Item>();
    }

    #endregion

    #region Player
    Player pl;
    #endregion

    public GameObject depthField;
    public Material boxmat;
    public ParticleSystem boxTear;
    public Volume volume;

    private void Update() {
        ServeEscape();
    }

    #region AudioClips

    [Header("Surface sounds")]
    public AudioClip[] stone;
    public AudioClip[] npcStone;
    public AudioClip[] wood;
    public AudioClip[] metall;
    public AudioClip[] grass;

    Event ev;

    /// <summary>
    /// Rotation state for GetClip, shared by all surface types: current index, step direction (+1
    /// or -1) and clips played since the last reshuffle.
    /// </summary>
    int randcounter = 0;
    int signc = 1;
    int playcount = 0;

    /// <summary>
    /// The array order must match the int values Utils.tint gives SurfaceType. Each array needs at
    /// least one clip, since the modulo by zero length throws.
    /// </summary>
    public AudioClip GetClip(SurfaceType sf) {
        AudioClip[][] clips = {wood,stone,metall,grass};
        var co = clips[Utils.tint(sf)];
        // Steps the index through the array. Example with 4 clips: calls return 1, 2, 3, 0; on the
        // fifth, playcount 5 > 4 reverses the direction and jumps to a random index.
        randcounter = (randcounter + signc) % co.Length;
        playcount += 1;
        if (playcount > co.Length) {
            signc *= -1;
            randcounter = UnityEngine.Random.Range(0,co.Length);
            playcount = 0;
        }
        // When stepping down, C# % keeps the sign, e.g. -1 % 4 is -1, so Abs folds negative
        // indices back into range.
        return co[Mathf.Abs(randcounter)];
    }

    public AudioClip GetNpcClip(SurfaceType sf) {
        // Same slot order as GetClip, with npcStone in place of stone and a random pick instead of
        // the rotation.
        AudioClip[][] clips = {wood,npcStone,metall,grass };
        return clips[Utils.tint(sf)].random();
    }

    #endregion

    #region Turning on/of

    /// <summary>
    /// Callbacks run by FixedUpdate about once a second with the elapsed seconds; returning true
    /// unregisters one.
    /// </summary>
    List<Func<float, bool>> secUpdaters = new List<Func<float, bool>>();
    float secondTimer = 0f;

    public void SecondUpdater(Func<float,bool> func) {
        secUpdaters.Add(func);
    }

    /// <summary>
    /// Callbacks run every LateUpdate through Updater registration; returning true unregisters one.
    /// </summary>
    List<Func<bool>> upfuncs = new List<Func<bool>>();

    /// <summary>
    /// One-shot actions queued by LateAct; the list is emptied after each LateUpdate run.
    /// </summary>
    List<Action> lateracts = new List<Action>();
    float timer = 0;
    #endregion

    #region Wall Stuff
    /// <summary>
    /// Index 0 is read as floor, 1 as ceiling and 2 as roll mesh in Awake, which needs their vertex
    /// colors and UVs.
    /// </summary>
    [Header("Oblizovka, 1 - floor, 2 - ceil, 3 - roll")]
    public Mesh[] flro;
    /// <summary>
    /// Indices of vertices whose color has red &gt;= 0.5 and blue &lt;= 0.1, collected per mesh in
    /// Awake.
    /// </summary>
    public static int[] cachedFloorCols { get; private set; }
    public static int[] cachedCeilCols { get; private set; }
    public static int[] cachedRollCols { get; private set; }
    /// <summary>
    /// UV width and height spanned by the marked vertices of each mesh, from initUv in Awake.
    /// </summary>
    public static Vector2 floorUvSize;
    public static Vector2 ceilUvSize;
    public static Vector2 rollUvSize;

    /// <summary>
    /// Created empty and marked dynamic in Awake for frequent rewrites.
    /// </summary>
    public static Mesh wallPutMesh;
    public Material wallmat;
    public Material rmvwallmat;
    #endregion

    #region Exit game
    public AudioClip[] wallRemoveSounds;
    [SerializeField] public Transform exitMenu;

    #endregion


    /// <summary>
    /// Methods run with no target and no arguments on OnExit, so each must be static and
    /// parameterless.
    /// </summary>
    static MethodInfo[] finalizeMethods;
    /// <summary>
    /// Runs once per type load: finds every class carrying the Finalize attribute and looks up the
    /// method named by that attribute's clear_meth, reading the attribute declared directly on the
    /// class.
    /// </summary>
    static GlobalLoader() {
        var fin = typeof(Finalize);
        finalizeMethods = typeof(GlobalLoader).Assembly
            .GetTypes()
            .Where(x => x.IsClass && x.GetCustomAttributes(fin,true).Length > 0)
            .Select(y => y.GetMethod((y.GetCustomAttributes(fin,false)[0] as Finalize).clear_meth))
            .ToArray();
    }

    /// <summary>
    /// Static, so icon sprites outlive scene reloads together with the static ibayTex2D they point
    /// into.
    /// </summary>
    static Dictionary<int, Sprite> itemIdToRect = new Dictionary<int, Sprite>();
    [SerializeField] Camera ibayItemsCamera;
    [SerializeField] Transform ibayItemsSpawn;

    /// <summary>
    /// Components of the hidden "ibayItem" object made in Start; Draw swaps the mesh and materials
    /// of each item onto it.
    /// </summary>
    MeshFilter cachedIbayItem_filter;
    MeshRenderer cachedIbayItem_renderer;

    /// <summary>
    /// Returns the cached icon for id. Otherwise it renders the item's mesh to the 256 texture and
    /// stamps it into the next free 128-pixel cell of the atlas. Uncached ids can only be drawn
    /// during Start's bake, while ibayImage, tempIbayCameraTex and ibayMat exist.
    /// </summary>
    public Sprite Draw(int id) {
        if (itemIdToRect.ContainsKey(id)) {
            return itemIdToRect[id];
        }
        // id must exist in items, because GetItem returns null for unknown ids.
        var obj = GetItem(id).gameObject;
        cachedIbayItem_filter.sharedMesh = obj.GetComponent<MeshFilter>().sharedMesh;
        cachedIbayItem_renderer.sharedMaterials = obj.GetComponent<MeshRenderer>().sharedMaterials;
        cachedIbayItem_filter.transform.position = ibayItemsSpawn.transform.position;
        cachedIbayItem_filter.transform.rotation = ibayItemsSpawn.transform.rotation;

        var bounds = cachedIbayItem_renderer.bounds;
        var pts = Utils.ProjectBounds(bounds, ibayItemsCamera);
        var zDepth = ibayItemsCamera.WorldToViewportPoint(cachedIbayItem_renderer.transform.position).z;
        // tan of half the vertical FOV: visible half-height per unit of distance.
        var viewExtentFracFactor = Mathf.Tan(Mathf.Deg2Rad * 0.5f * ibayItemsCamera.fieldOfView);
        var extraPadding = 2;
        // Half of the larger projected extent, scaled by depth times that tangent and by 1 +
        // extraPadding = 3 to leave a margin.
        var extraDistance = Mathf.Max(
            (pts.max - pts.min).x * 0.5f,
            (pts.max - pts.min).y * 0.5f) * (zDepth * viewExtentFracFactor) * (1 + extraPadding);
        // The expression reduces to extraDistance / tan(halfFov), the distance at which half the
        // view height equals extraDistance, measured back along the camera's forward from the
        // bounds center.
        ibayItemsCamera.transform.position = 
            bounds.center - ibayItemsCamera.transform.forward * 
            (ibayItemsCamera.farClipPlane - (viewExtentFracFactor * ibayItemsCamera.farClipPlane - extraDistance) / viewExtentFracFactor);


        tempIbayCameraTex.DiscardContents(true, true);

        // Fills the temporary target with black before rendering, so the new icon starts on a
        // black background.
        Graphics.Blit(Texture2D.blackTexture, tempIbayCameraTex);

        ibayItemsCamera.Render();


        var old = RenderTexture.active;
        RenderTexture.active = ibayImage;
        GL.PushMatrix();
        // Cell size in clip space: the range -1..1 spans 2, so with 16 cells per row each is
        // 0.125.
        float offsetH = 2f / ibayMaxStep;
        // Column is currentPtr % 16, row currentPtr / 16. Example: currentPtr 18 gives column 2,
        // row 1, so off is (0.25, 0.125).
        Vector3 off = new Vector3(currentPtr % ibayMaxStep * offsetH, (currentPtr / ibayMaxStep) * offsetH, 0);
        if (ibayMat.SetPass(0)) {
            // Identity matrices make the quad vertices clip-space coordinates, placed directly
            // onto the atlas.
            GL.modelview = Matrix4x4.identity;
            GL.LoadProjectionMatrix(Matrix4x4.identity);
            // The UVs set in Start crop the middle 0.15–0.85 of the camera image into this cell.
            ibayDrawMesh.vertices = new Vector3[] {
                off + new Vector3(-1,-1,0),
                off + new Vector3(-1,-1 + offsetH,0),
                off + new Vector3(-1 + offsetH,-1 + offsetH,0),
                off + new Vector3(-1 + offsetH,-1,0)
            };
            Graphics.DrawMeshNow(ibayDrawMesh, Matrix4x4.identity, 0);
        }
        GL.PopMatrix();
        RenderTexture.active = old;
        ++currentPtr;

        // off * 1024 converts to pixels: off.x 0.25 gives x 256, which is column 2 of 128-pixel
        // cells. The pivot is the center.
        var rect = new Rect(((off.x * 2048) / 2f), (off.y * 2048) / 2f, 128, 128);
        var spr = Sprite.Create(ibayTex2D, rect, Vector2.one * 0.5f);
        itemIdToRect.Add(id, spr);
        return spr;
    }

    static RenderTexture tempIbayCameraTex;
    static Mesh ibayDrawMesh;
    static Material ibayMat;
    /// <summary>
    /// Cells per atlas row and column: 2048 / 16 = 128 pixels each.
    /// </summary>
    static int ibayMaxStep = 16;
    static Texture2D ibayTex2D;
    static bool ibayItemsInitialized = false;
    /// <summary>
    /// Next free atlas cell, advanced by each uncached Draw.
    /// </summary>
    int currentPtr = 0;
    [SerializeField] CanvasGroup mainCanvasGroup;

    /// <summary>
    /// The atlas bake runs only on the first Start per process because the flag is static; later
    /// instances reuse the static sprites.
    /// </summary>
    void Start() {
        if (!ibayItemsInitialized) {
            ibayItemsInitialized = true;
            ibayItemsCamera.aspect = 1;
            var filtOn = new GameObject("ibayItem");
            cachedIbayItem_filter = filtOn.AddComponent<MeshFilter>();
            cachedIbayItem_renderer = filtOn.AddComponent<MeshRenderer>();
            ibayTex2D = new Texture2D(2048, 2048,TextureFormat.ARGB32,false);
            ibayDrawMesh = new Mesh();
            ibayDrawMesh.vertices = new Vector3[] {
                new Vector3(-1,-1),
                new Vector3(-1,1),
                new Vector3(1,1),
                new Vector3(1,-1)
            };
            ibayDrawMesh.triangles = new int[] { 0, 1, 2, 0, 2, 3 };
            ibayDrawMesh.uv = new Vector2[] {
                new Vector2(0.15f,0.15f),
                new Vector2(0.15f,0.85f) ,
                new Vector2(0.85f,0.85f) ,
                new Vector2(0.85f,0.15f)
            };

            // Temporary targets with an 8-bit depth buffer, released at the end of this block.
            ibayImage = RenderTexture.GetTemporary(2048, 2048, 8, RenderTextureFormat.ARGB32);
            tempIbayCameraTex = RenderTexture.GetTemporary(256, 256, 8, RenderTextureFormat.ARGB32);


            // An unlit URP material that samples the camera texture through _BaseMap, so the quad
            // copies the icon into the atlas.
            ibayMat = new Material(Shader.Find("Universal Render Pipeline/Unlit"));
            ibayMat.SetTexture("_BaseMap", tempIbayCameraTex);
            ibayItemsCamera.targetTexture = tempIbayCameraTex;
            // Fills atlas cells in load order and caches a sprite for each IbaySold item.
            Utils.Modify(Resources.LoadAll<IbaySold>("items"), x => {
                Draw(x.item.getId);
            });
            var old = RenderTexture.active;
            RenderTexture.active = ibayImage;
            // Copies the atlas from the active RenderTexture into ibayTex2D. Apply(false, true)
            // uploads it without mipmaps and drops the CPU copy, so the texture can't be read back
            // after this.
            ibayTex2D.ReadPixels(new Rect(0, 0, 2048, 2048), 0, 0);
            ibayTex2D.Compress(true);
            RenderTexture.active = old;
            ibayTex2D.Apply(false,true);
            // After release, Draw can only return cached ids.
            RenderTexture.ReleaseTemporary(ibayImage);
            RenderTexture.ReleaseTemporary(tempIbayCameraTex);
            ibayImage = null;
            tempIbayCameraTex = null;
            Destroy(ibayMat);
            ibayMat = null;
        }

        priceGroup = priceShower.transform.parent.GetComponent<CanvasGroup>();
        priceCoruter = new SingleCoroutine(this);

        CursorData.ResetForced();

        // On exit, every Finalize method found by the static constructor is invoked statically.
        OnExit += () => {
            Utils.Modify(finalizeMethods, x => {
                x.Invoke(null, null);
            });
        };

        var gameSetts = exitMenu.GetComponentInChildren<GameSettings>(true);
        gameSetts.Initialize();
        
        // Lowest order (-2), so it is served last. Opening pauses time and audio, blurs, claims
        // the cursor, marks the player busy and hides the main canvas; closing reverses all of it
        // and also hides the settings panel.
        WantEscape(exitMenu,()=> {
            if (exitMenu.gameObject.activeSelf) {
                gameSetts.gameObject.SetActive(false);
                exitMenu.gameObject.SetActive(false);
                GaussianBlur.SetIntensity(0, 0.2f);
                CursorData.Free("exitMenu");
                AudioListener.pause = false;
                Time.timeScale = 1;
                pl.busier.Free(ItemBusy.Dialog);
                mainCanvasGroup.alpha = 1;
            } else {
                exitMenu.gameObject.SetActive(true);
                AudioListener.pause = true;
                CursorData.Busy("exitMenu");
                Time.timeScale = 0;
                pl.busier.Busy(ItemBusy.Dialog);
                GaussianBlur.SetIntensity(1, 0.2f);
                mainCanvasGroup.alpha = 0;
            }
        },()=>true,false,-2);

        // Order -1 puts it ahead of the exit menu, and the exit menu isn't throughall, so one
        // Escape press in settings only closes settings and restores the two menu buttons.
        WantEscape(gameSetts, () => {
            gameSetts.gameObject.SetActive(false);
            exitMenu.GetChild(0).gameObject.SetActive(true);
            exitMenu.GetChild(1).gameObject.SetActive(true);
        },()=> gameSetts.gameObject.activeInHierarchy,false,-1);

        // The exit menu's child order matters: child 0 leaves the game and loads scene 1, child 1
        // opens settings and hides both buttons.
        exitMenu.GetChild(0).GetComponent<label>().OnClick.AddListener(() => {
            ExitFromCurrentGame();
            SceneManager.LoadScene(1);
        });
        exitMenu.GetChild(1).GetComponent<label>().OnClick.AddListener(() => {
            gameSetts.UpdateValues();
            gameSetts.gameObject.SetActive(true);
            exitMenu.GetChild(0).gameObject.SetActive(false);
            exitMenu.GetChild(1).gameObject.SetActive(false);
        });
        // Without an initialized Steam session the game leaves at once to scene 1, and the money
        // reset and autosave below are never set up.
        if (!SteamManager.Initialized) {
            ExitFromCurrentGame();
            SceneManager.LoadScene(1);
        } else {
            // collectedMoney restarts at 0 whenever DayNightChange reports true.
            Sing<DayCycle>.get.DayNightChange += (x) => {
                if (x) collectedMoney = 0;
            };
            // Adds about one second per tick. Past 600 it shows saveField and, through
            // Utils.LateStart(2, ...), saves, sets Player.freezed and hides the field; returning
            // false keeps the callback registered.
            SecondUpdater(x => {
                autoSaveTimer += x;
                if (autoSaveTimer > 600) {
                    saveField.SetActive(true);
                    Utils.LateStart(2, () => {
                        Sing<SaveManager>.get.Save();
                        Player.freezed = true;
                        saveField.SetActive(false);
                    });
                    autoSaveTimer = 0;
                }
                return false;
            });
        }
    }

    #region Fade
    /// <summary>
    /// Starts at the opposite alpha and lerps with scaled Time.deltaTime, so it advances only while
    /// Time.timeScale is above zero.
    /// </summary>
    IEnumerator Fade(float time,float targetAlpha) {
        float timer = 0;
        priceGroup.alpha = 1 - targetAlpha;
        while (timer < time) {
            yield return null;
            timer += Time.deltaTime;
            priceGroup.alpha = Mathf.Lerp(1- targetAlpha,targetAlpha,timer/time);
        }
        priceGroup.alpha = targetAlpha;
        if (targetAlpha == 0) priceGroup.gameObject.SetActive(false);
    }
    #endregion

    #region Symbols
    /// <summary>
    /// Digit string matched by CheckCommand; ResetSymb empties it and resets timer.
    /// </summary>
    string curr;
    bool showinfo;

    private void ResetSymb() {
        curr = "";
        timer = 0;
    }

    /// <summary>
    /// Runs the action bound to the exact string in curr. "446" and "045" don't call ResetSymb, so
    /// curr keeps its value after them; "978" logs how many milliseconds Shop.Buy took.
    /// </summary>
    private void CheckCommand() {
        switch (curr) {
            case "446":
                var dc = Sing<DayCycle>.get;
                dc.SetNight();
                break;
            case "045":
                var pl = Sing<Player>.get;
                MoneyStack.CreateMoney(pl.transform.position, Quaternion.Euler(new Vector3(0,Random.Range(-180,180),0)), 3000);
                break;
            case "978":
                Stopwatch sw = Stopwatch.StartNew();
                sw.Restart();
                var sh = Sing<Shop>.get;
                sh.Buy();
                ResetSymb();
                sw.Stop();
                Debug.Log(sw.Elapsed.TotalMilliseconds);
                break;
            case "676":
                showinfo = !showinfo;
                ResetSymb();
                break;
            case "77":
                var st = Singleton<Stats>.get;
                st.SetValNT(0, 0.1f);
                ResetSymb();
                break;
            case "88":
                var st1 = Singleton<Stats>.get;
                st1.SetValNT(1, 0.1f);
                ResetSymb();
                break;
            case "99":
                var st2 = Singleton<Stats>.get;
                st2.SetValNT(2, 0.1f);
                ResetSymb();
                break;
            case "00":
                var st3 = Singleton<Stats>.get;
                st3.SetValNT(3, 0.02f);
                ResetSymb();
                break;
            case "234":
                SceneManager.LoadScene(0);
                ResetSymb();
                break;
            case "865":
                TestBlur.work = !TestBlur.work;
                ResetSymb();
                break;
            case "867":
                GaussianBlur.SetIntensity(1,0.25f);
                ResetSymb();
                break;
            case "866":
                GaussianBlur.SetIntensity(0, 0.25f);
                ResetSymb();
                break;
            case "854":
                depthField.SetActive(true);
                ResetSymb();
                break;
            case "853":
                depthField.SetActive(false);
                ResetSymb();
                break;
        }
    }
    #endregion

    /// <summary>
    /// Removing first keeps an equal delegate registered only once and moves it to the end of the
    /// run order.
    /// </summary>
    public void Updater(Func<bool> func) {
        upfuncs.Remove(func);
        upfuncs.Add(func);
    }

    public void LateAct(Action act, int order = 0) {
        // The action runs once in the next LateUpdate drain.
        lateracts.Add(act);
    }


    /// <summary>
    /// Updater callbacks run before late actions, so LateAct work queued during Update, such as the
    /// price fade, happens in the same frame.
    /// </summary>
    private void LateUpdate() {
        #region Global funcs update
        for (int i = 0; i < upfuncs.Count; i++) {
            if (upfuncs[i]()) {
                upfuncs.RemoveAt(i);
                --i;
            }
        }
        #endregion
        #region Late Actions
        Utils.Modify(lateracts, x => x());
        if (lateracts.Count > 0) lateracts.Clear();
        #endregion
    }

    bool numeric(int key) => key >= 0 && key <= 9;

    private void Awake() {
        m_saver = new Club.Saves.Save.Saver(this);

        InitTransforms();
        cachedDescrMesh = new Mesh();
        cachedDescrMesh.MarkDynamic();
        // 4 background vertices plus 6 cells of 8 (two quads each) makes 52; tr holds 26
        // triangles, 78 indices, which is 6 + 6 * 12.
        Vector3[] ptr = new Vector3[4 + 6 * 8];
        int[] tr = new int[(ptr.Length / 2) * 3];
        Vector2[] uv = new Vector2[ptr.Length];
        ptr[0] = new Vector3(-0.8f, 0, 0.7f);
        ptr[1] = new Vector3(0.8f, 0, 0.7f);
        ptr[2] = new Vector3(-0.8f, 0, -0.7f);
        ptr[3] = new Vector3(0.8f, 0, -0.7f);
        tr[0] = 2;
        tr[1] = 0;
        tr[2] = 1;
        tr[3] = 2;
        tr[4] = 1;
        tr[5] = 3;

        var size = 0.36f;
        var charmargin = 0.2f;

        for (int i = 0; i < 6; i++) {
            // i / 3 picks the column (x + 0.7) and i % 3 the row (z - 0.46 per row). Example: i =
            // 4 gives (0.7, 0, -0.46).
            var daop = new Vector3(i / 3 * 0.7f, 0, -(i % 3) * (size + 0.1f));
            // Each cell is a 0.36 icon quad and a 0.2 quad beside it, raised 0.001 above the
            // background.
            ptr[4 + i * 8] = new Vector3(-0.7f, 0.001f, 0.6f) + daop;
            ptr[5 + i * 8] = new Vector3(-0.7f + size, 0.001f, 0.6f) + daop;
            ptr[6 + i * 8] = new Vector3(-0.7f, 0.001f, 0.6f - size) + daop;
            ptr[7 + i * 8] = new Vector3(-0.7f + size, 0.001f, 0.6f - size) + daop;
            ptr[8 + i * 8] = new Vector3(-0.62f + size, 0.001f, 0.52f) + daop;
            ptr[9 + i * 8] = new Vector3(-0.62f + size + charmargin, 0.001f, 0.52f) + daop;
            ptr[10 + i * 8] = new Vector3(-0.62f + size, 0.001f, 0.52f - charmargin) + daop;
            ptr[11 + i * 8] = new Vector3(-0.62f + size + charmargin, 0.001f, 0.52f - charmargin) + daop;

            tr[6 + i * 12] = 6 + i * 8;
            tr[7 + i * 12] = 4 + i * 8;
            tr[8 + i * 12] = 5 + i * 8;
            tr[9 + i * 12] = 6 + i * 8;
            tr[10 + i * 12] = 5 + i * 8;
            tr[11 + i * 12] = 7 + i * 8;

            tr[12 + i * 12] = 10 + i * 8;
            tr[13 + i * 12] = 8 + i * 8;
            tr[14 + i * 12] = 9 + i * 8;
            tr[15 + i * 12] = 10 + i * 8;
            tr[16 + i * 12] = 9 + i * 8;
            tr[17 + i * 12] = 11 + i * 8;

            // Only the four icon-quad vertices of each cell get UVs, from sprites 3..8; the small
            // quad's UVs stay zero. compTableDescrSprites needs at least 9 entries.
            Array.Copy(compTableDescrSprites[i + 3].uv,0,uv,4 + i * 8,4);
        }
        Array.Copy(compTableDescrSprites[0].uv,0,uv,0,4);

        cachedDescrMesh.vertices = ptr;
        cachedDescrMesh.uv = uv;
        cachedDescrMesh.triangles = tr;
        cachedDescrMesh.RecalculateBounds();
        cachedDescrMesh.RecalculateNormals();

        wallPutMesh = new Mesh();
        wallPutMesh.MarkDynamic();

        {
            var vers = new List<int>();
            // Collects indices of marked vertices; each initUv call must run before vers.Clear,
            // since initUv reads vers.
            Utils.Modify(flro[0].colors, (x, y) => {
                if (x.r >= 0.5f && x.b <= 0.1f)
                    vers.Add(y);
            });
            floorUvSize = initUv(flro[0].uv);
            cachedFloorCols = vers.ToArray();
            vers.Clear();

            Utils.Modify(flro[1].colors, (x, y) => {
                if (x.r >= 0.5f && x.b <= 0.1f)
                    vers.Add(y);
            });
            ceilUvSize = initUv(flro[1].uv);
            cachedCeilCols = vers.ToArray();
            vers.Clear();

            Utils.Modify(flro[2].colors, (x, y) => {
                if (x.r >= 0.5f && x.b <= 0.1f)
                    vers.Add(y);
            });
            rollUvSize = initUv(flro[2].uv);
            cachedRollCols = vers.ToArray();
            vers.Clear();

            // max_* ends up holding the smallest coordinate and min_* the largest, both clamped by
            // the 0 and 10 start values. Example: x 0.2..0.7 and y 0.1..0.4 give (0.5, 0.3); an
            // empty vers gives (-10, -10).
            Vector2 initUv(Vector2[] fluvs) {
                float max_y = 10;
                float min_y = 0;

                float max_x = 10;
                float min_x = 0;
                int index;
                for (int i = 0; i < vers.Count; i++) {
                    index = vers[i];
                    max_y = Mathf.Min(fluvs[index].y, max_y);
                    max_x = Mathf.Min(fluvs[index].x, max_x);

                    min_x = Mathf.Max(fluvs[index].x, min_x);
                    min_y = Mathf.Max(fluvs[index].y, min_y);
                }
                return new Vector2(min_x - max_x, min_y - max_y);
            }
        }

        pl = Sing<Player>.get;

        // Remove before Add lets a later item with the same id replace an earlier one instead of
        // throwing.
        t_items = Resources.LoadAll<Item>("Items");
        items = new Dictionary<int, Item>();
        for (int i = 0; i < t_items.Length; i++) {
            var ix = t_items[i].getId;
            items.Remove(ix);
            items.Add(ix, t_items[i]);
        }
    }

    /// <summary>
    /// Starts with an empty handler so invoking it never meets null.
    /// </summary>
    public event Action OnExit = () => { };

    /// <summary>
    /// Notifies every active MonoBehaviour implementing IScreenSizeChanged with width, height and
    /// aspect. last_screensize starts at (0,0), so the first call always notifies.
    /// </summary>
    private void CheckScreenResize() {
        var currRes = new Vector2Int(Screen.width,Screen.height);
        if (currRes != last_screensize) {
            var oies = FindObjectsOfType<MonoBehaviour>();
            if (oies != null) {
                Utils.Modify(oies,(x)=> {
                    if (x is IScreenSizeChanged ics) ics.UpdateScreen(currRes.x,currRes.y,currRes.x/(float)currRes.y);
                });
            }
        }
        last_screensize = currRes;
    }

    Vector2Int last_screensize;

    /// <summary>
    /// Second ticks get the accumulated time, just over 1, rather than exactly 1.
    /// </summary>
    private void FixedUpdate() {
        secondTimer += Time.fixedDeltaTime;
        if (secondTimer > 1) {
            for (int i = 0; i < secUpdaters.Count; i++) {
                if (secUpdaters[i](secondTimer)) {
                    secUpdaters.RemoveAt(i);
                    --i;
                }
            }
            secondTimer = 0;
        }
        CheckScreenResize();
        ttm += Time.fixedDeltaTime;
        if (ttm > 2f) {
            for (int i = 0; i < usedDynamicTransforms.Count; i++) {
                // Takes back transforms held longer than DynTwaitingTime; the step back is needed
                // because ReturnDynamicTransform removes that list entry.
                if (Time.time - usedDynamicTransforms[i].Item2 > DynTwaitingTime) {
                    ReturnDynamicTransform(usedDynamicTransforms[i].Item1);
                    --i;
                }
            }
            ttm = 0;
        }
    }

    [SpaceAttribute(10)]
    public Material techHandMat;

    public Sprite[] compTableDescrSprites;
    public Sprite[] clubWalls;

    [Header("ComputerTableDescriptorV2")]
    public Material[] compTableDescrMats;

    [Header("Technic Item Wear Tear Drawer")]
    public AnimationCurve eruditFunc;
    public Image wearTearProgressBar;
    public Text wearTearDrawer;
    public Text wearTearPrecision;

    [Header("Fonts")]
    public Font deffont;

    public AudioClip eat;
    public AudioClip drink;

    [Header("Curves")]
    public AnimationCurve[] animcurves;

    [Header("Window Images")]
    public Sprite borders;
    public Sprite bar;
    public Sprite exit;
    public Sprite fullscreen;
    public Sprite rollup;

    public static Mesh cachedDescrMesh;

    [Space(10)]
    public AudioClip brokeSound;

    /// <summary>
    /// Saved via JsonProperty; its running total is reported as the "300fuel" stat.
    /// </summary>
    [JsonProperty] private float collectedFuel = 0;
    /// <summary>
    /// Saved via JsonProperty; CollectMoney and day changes reset it.
    /// </summary>
    [JsonProperty] private int collectedMoney = 0;

    /// <summary>
    /// Sets the achievement each time the total reaches 1000 and drops any excess. Example: 600
    /// then 500 gives 1100, which triggers it and leaves 0.
    /// </summary>
    public void CollectMoney(int mney) {
        collectedMoney += mney;
        if (collectedMoney >= 1000) {
            collectedMoney = 0;
            GlobalLoader.SetAchievement("1000dollars");
        }
    }

    /// <summary>
    /// Batches stat updates: at most one pending second tick sends the truncated total, then clears
    /// cltUpdated.
    /// </summary>
    public void CollectFuel(float fuel) {
        collectedFuel += fuel;
        if (!cltUpdated) {
            SecondUpdater((x) => {
                GlobalLoader.SetStat("300fuel", (int)collectedFuel);
                cltUpdated = false;
                return true;
            });
            cltUpdated = true;
        }
    }
    bool cltUpdated = false;

    bool achUpdated = false;

    /// <summary>
    /// Sets the achievement only when RequestCurrentStats succeeds; the store is queued through
    /// LateAct at most once until StoreStats runs.
    /// </summary>
    public static void SetAchievement(string name) {
        var gl = Sing<GlobalLoader>.get;
        if (Steamworks.SteamUserStats.RequestCurrentStats()) {
            Steamworks.SteamUserStats.SetAchievement(name);
        }
        if (!gl.achUpdated) {
            gl.LateAct(gl.StoreStats,0);
            gl.achUpdated = true;
        }
    }

    /// <summary>
    /// float overload of SetStat, batched the same way as SetAchievement.
    /// </summary>
    public static void SetStat(string name,float progress) {
        var gl = Sing<GlobalLoader>.get;
        if (Steamworks.SteamUserStats.RequestCurrentStats()) {
            Steamworks.SteamUserStats.SetStat(name,progress);
        }
        if (!gl.achUpdated) {
            gl.LateAct(gl.StoreStats,0);
            gl.achUpdated = true;
        }
    }

    /// <summary>
    /// int overload, matching Steam's integer stats.
    /// </summary>
    public static void SetStat(string name, int progress) {
        var gl = Sing<GlobalLoader>.get;
        if (Steamworks.SteamUserStats.RequestCurrentStats()) {
            Steamworks.SteamUserStats.SetStat(name, progress);
        }
        if (!gl.achUpdated) {
            gl.LateAct(gl.StoreStats, 0);
            gl.achUpdated = true;
        }
    }

    [SerializeField] GameObject saveField;

    /// <summary>
    /// Flushes pending Steam stats and allows the next change to queue another store.
    /// </summary>
    void StoreStats() {
        Steamworks.SteamUserStats.StoreStats();
        achUpdated = false;
    }

    /// <summary>
    /// Undoes the pause, audio mute and cursor claim of the exit menu, then runs OnExit.
    /// </summary>
    public void ExitFromCurrentGame() {
        Time.timeScale = 1;
        AudioListener.pause = false;
        CursorData.Free("exitMenu");
        OnExit();
    }

    /// <summary>
    /// The descriptor mesh is static; destroying it here frees it for each scene this loader
    /// leaves.
    /// </summary>
    private void OnDestroy() {
        Destroy(cachedDescrMesh);
        cachedDescrMesh = null;
    }

    float autoSaveTimer = 0;

    #region Save&Despawn&Clear
    Club.Saves.Save.Saver m_saver;
    public Club.Saves.Save.Saver saver => m_saver;
    #endregion

    private void OnApplicationQuit() {
        GameSettings.SaveSettings();
    }

    /// <summary>
    /// Saved via JsonProperty alongside steamHelp.
    /// </summary>
    [JsonProperty, HideInInspector] public bool tableHelp = false;
    [JsonProperty, HideInInspector] public bool steamHelp = false;

    /// <summary>
    /// One Escape registration; ServeEscape works with copies read from the list.
    /// </summary>
    private struct Escape {
        public UnityEngine.Object obj;
        public Func<bool> active;

        public bool throughall;
        public Action onescape;

        public int order;

        /// <summary>
        /// Returns true when the handler ran. It is skipped when inactive, or when a handler
        /// already ran and this one isn't throughall.
        /// </summary>
        public bool Serve(bool used) {
            if (!active() || (!throughall && used)) return false;
            onescape();
            return true;
        }
    }
}
