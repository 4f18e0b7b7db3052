using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Club.Saves;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// The game scene's core objects as the scene holds them, with the serialized fields their Awake and
// Start read. Build wakes them in hierarchy order (the loader first, as the scene's script order has
// it) and steps one frame, so every Start has run:
//   var scene = GameScene.Build();            // Steam marked running; Build(steam: false) leaves it off;
//                                             // Build(setup: s => …) adds scene pieces before the first frame
//   scene.loader / player / money / day / saves / leftMenu / errors / shower / descriptor / stats
//   scene.canvas, scene.exitMenu              // the UI canvas (EventSystem + GraphicRaycaster), the pause menu
//   GameScene.Item(id)                        // an item prefab under Resources/Items, for GlobalLoader.CreateItem
//   scene.Hold(id)                            // creates item id, looks at it, takes it with Interact: held
//   scene.LookAt(obj)                         // turns the player and its camera toward an object
//   GameScene.Tap(key)                        // a key pressed for one frame
//   GameScene.Register()                      // the scene for the menu to load by name ("SampleScene", index 2);
//                                             // Register(setup: s => …) adds to it as Build does
//   GameScene.Click(go)                       // pointer down, up and click at go's middle, as the EventSystem sends them
//   using var folder = new GameScene.Folder(); // Application.dataPath in a temp folder (folder.root/Data)
//   GameScene.AssertNoErrors()                // no exception or error in EngineLoop.log
public class GameScene
{
    public GlobalLoader loader;
    public Player player;
    public Money money;
    public DayCycle day;
    public SaveManager saves;
    public LeftMenu leftMenu;
    public ErrorHandler errors;
    public DataShower shower;
    public MainItemDescriptor descriptor;
    public Stats stats;
    public Canvas canvas;
    public Transform exitMenu;

    // setup adds what a job's scene holds besides (a dialog panel under the DataShower, say) before
    // the first frame's Starts.
    public static GameScene Build(bool steam = true, Action<GameScene> setup = null)
    {
        if (steam) Steamworks.SteamAPI.SetRunning(true, "persona");
        var s = Create();
        setup?.Invoke(s);
        EngineLoop.Step();
        return s;
    }

    // The game scene as the menu loads it by name ("SampleScene"); its Starts run in the next frame.
    public static void Register(Action<GameScene> setup = null) => EngineLoop.RegisterScene(2, "SampleScene", () =>
    {
        var s = Create();
        setup?.Invoke(s);
    });

    static GameScene Create()
    {
        var s = new GameScene();
        var root = new GameObject("scene");
        root.SetActive(false);
        var ui = Add<Canvas>("Canvas", root.transform, typeof(RectTransform), typeof(GraphicRaycaster));
        s.canvas = ui;
        Add<EventSystem>("EventSystem", root.transform);

        s.loader = Add<GlobalLoader>("GlobalLoader", root.transform);
        s.saves = Add<SaveManager>("SaveManager", root.transform);
        var price = Add<CanvasGroup>("price", ui.transform, typeof(RectTransform));
        TestBase.Set(s.loader, "priceShower", Add<Text>("priceShower", price.transform));
        TestBase.Set(s.loader, "mainCanvasGroup", ui.gameObject.AddComponent<CanvasGroup>());
        var saveField = Add<RectTransform>("saveField", ui.transform, typeof(RectTransform)).gameObject;
        saveField.SetActive(false);
        TestBase.Set(s.loader, "saveField", saveField);
        var ibayCam = Add<Camera>("ibayItemsCamera", root.transform);
        TestBase.Set(s.loader, "ibayItemsCamera", ibayCam);
        TestBase.Set(s.loader, "ibayItemsSpawn", ibayCam.transform);
        s.loader.compTableDescrSprites = Enumerable.Range(0, 9).Select(i => Resources.Load<Sprite>("descr" + i)).ToArray();
        s.loader.flro = new[] { Quad(), Quad(), Quad() };
        s.loader.stone = s.loader.npcStone = s.loader.wood = s.loader.metall = s.loader.grass = new[] { Resources.Load<AudioClip>("step") };
        s.exitMenu = s.loader.exitMenu = Add<RectTransform>("exitMenu", ui.transform, typeof(RectTransform));
        Add<label>("exit", s.exitMenu, typeof(Text));
        Add<label>("settings", s.exitMenu, typeof(Text));
        Settings(s.exitMenu).gameObject.SetActive(false);
        s.exitMenu.gameObject.SetActive(false);

        Add<FloatingOrigin>("FloatingOrigin", root.transform);
        Add<ObjectLOD>("ObjectLOD", root.transform);
        Add<CellLODManager>("CellLODManager", root.transform);
        s.player = Add<Player>("Player", root.transform, typeof(CharacterController), typeof(AudioSource));
        var p = s.player;
        s.stats = p.gameObject.AddComponent<Stats>();
        p.controller = p.GetComponent<CharacterController>();
        p.source = p.GetComponent<AudioSource>();
        p.walkAnim = p.gameObject.AddComponent<Animator>();
        p.campivot = Add<Transform>("campivot", p.transform);
        p.gameObject.layer = CachedLayers.player;
        p.campivot.localPosition = new Vector3(0, 1.6f, 0);
        p.cam = Add<Camera>("cam", p.campivot);
        p.itemholder_anim = Add<Animator>("itemholder_anim", p.cam.transform);
        p.itemholder = Add<Transform>("itemholder", p.itemholder_anim.transform);
        p.leftholder = Add<Transform>("leftholder", p.itemholder_anim.transform);
        p.pissSystem = Add<ParticleSystem>("piss", p.cam.transform, typeof(AudioSource));
        Add<Transform>("stream", p.pissSystem.transform);
        p.takeCurve = p.takeCurve2 = p.hidecurve = AnimationCurve.Linear(0, 0, 1, 1);
        p.putshader = Shader.Find("put");

        s.money = Add<Money>("Money", root.transform);
        s.money.wallet = Add<MeshRenderer>("wallet", p.leftholder);
        s.leftMenu = Add<LeftMenu>("LeftMenu", ui.transform, typeof(RectTransform), typeof(Animator));
        var lm = s.leftMenu;
        lm.anim = lm.GetComponent<Animator>();
        lm.lefth_t = Add<Transform>("items", p.leftholder);
        for (int i = 0; i < 3; i++) Add<Transform>("item" + i, lm.lefth_t);
        lm.leftholder = Add<Image>("holder", lm.transform);
        lm.ico = Add<Image>("ico", lm.transform);
        lm.text = Add<Text>("text", lm.transform);
        lm.curve = lm.shCurve = AnimationCurve.Linear(0, 0, 1, 1);
        s.errors = Add<ErrorHandler>("ErrorHandler", ui.transform, typeof(Text));

        s.day = Add<DayCycle>("DayCycle", root.transform);
        s.day.dirlight = Add<Light>("sun", root.transform);
        s.day.moonlight = Add<Light>("moonlight", root.transform);
        s.day.moon = Add<Transform>("moon", root.transform);
        s.day.ambientCurve = AnimationCurve.Linear(0, 0, 1, 1);

        s.shower = Add<DataShower>("DataShower", ui.transform, typeof(RectTransform));
        s.shower.curve = AnimationCurve.Linear(0, 0, 1, 1);
        var cursor = Add<CursorFade>("cursor", ui.transform, typeof(RectTransform));
        cursor.cursor = Add<Image>("cursor", cursor.transform);
        cursor.cursordelta = Add<Image>("cursordelta", cursor.transform);
        cursor.customCursors = new[] { new CursorFade.CursorImage { ctype = CursorType.Computer, image = Resources.Load<Sprite>("Icons/computer") } };
        s.descriptor = Add<MainItemDescriptor>("MainItemDescriptor", ui.transform, typeof(RectTransform));
        s.descriptor.fade = AnimationCurve.Linear(0, 0, 1, 1);
        s.descriptor.cursor = cursor;
        s.descriptor.descr_pivot = Rows("descr", s.descriptor.transform);
        s.descriptor.lowerholder = Rows("lower", s.descriptor.transform);

        root.SetActive(true);
        foreach (var t in root.transform.Cast<Transform>().ToArray()) t.SetParent(null, true);
        UnityEngine.Object.Destroy(root);
        return s;
    }

    // GameSettings as its page holds it: three sliders, two toggles, the resolution dropdown, the reset
    // button and the hidden key template (its name and key texts) under the keys pivot.
    public static GameSettings Settings(Transform parent)
    {
        var gs = Add<GameSettings>("settings", parent, typeof(RectTransform));
        foreach (var f in new[] { "music", "totalSound", "sensitivity" }) TestBase.Set(gs, f, Add<Slider>(f, gs.transform));
        foreach (var f in new[] { "mouseInvertX", "mouseInvertY" }) TestBase.Set(gs, f, Add<Toggle>(f, gs.transform));
        TestBase.Set(gs, "resolution", Add<Dropdown>("resolution", gs.transform));
        TestBase.Set(gs, "resetButton", Add<label>("reset", gs.transform, typeof(Text)));
        var keys = Add<RectTransform>("keys", gs.transform, typeof(RectTransform));
        var key = Add<RectTransform>("key", keys, typeof(RectTransform)).gameObject;
        Add<Text>("key", key.transform);
        Add<Text>("name", key.transform);
        key.SetActive(false);
        TestBase.Set(gs, "keysPivot", keys);
        TestBase.Set(gs, "keyPref", key);
        return gs;
    }

    // An item prefab with its id, a unit box mesh, collider and rigidbody, under Resources/Items where
    // GlobalLoader.Awake loads them: register before Build.
    public static Item Item(int id)
    {
        var box = Scenery.Box("item" + id, Vector3.one * 0.2f, Vector3.zero);
        box.gameObject.SetActive(false);
        box.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        box.gameObject.AddComponent<Rigidbody>();
        var item = box.gameObject.AddComponent<Item>();
        TestBase.Set(item, "id", id);
        EngineLoop.RegisterResource("Items/item" + id, box.gameObject);
        return item;
    }

    // An item from GlobalLoader put within reach in front of the camera, taken as the player takes it
    // (looks at it, presses Interact) and held after the take animation.
    public Item Hold(int id)
    {
        var item = loader.CreateItem(id);
        item.transform.position = player.cam.transform.position + new Vector3(0.5f, -0.5f, 1);
        LookAt(item);
        EngineLoop.Step();
        Tap(Controls.Interact);
        EngineLoop.Run(1);
        return item;
    }

    // A key pressed for one frame.
    public static void Tap(KeyCode key)
    {
        EngineLoop.Press(key);
        EngineLoop.Step();
        EngineLoop.Release(key);
    }

    // Turns the player's body (yaw) and camera pivot (pitch) so the camera looks at the object.
    public void LookAt(Component target)
    {
        var dir = target.transform.position - player.cam.transform.position;
        player.transform.rotation = Quaternion.LookRotation(new Vector3(dir.x, 0, dir.z));
        player.campivot.localRotation = Quaternion.Euler(-Mathf.Asin(dir.normalized.y) * Mathf.Rad2Deg, 0, 0);
    }

    public static void Click(GameObject target)
    {
        var rect = (RectTransform)target.transform;
        var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = rect.TransformPoint(rect.rect.center) };
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
    }

    public static void AssertNoErrors() =>
        Assert.DoesNotContain(EngineLoop.log, l => l.StartsWith("Exception:") || l.StartsWith("Error:"));

    // A game folder of the test's own: Application.dataPath is its Data, the saves go beside it.
    public sealed class Folder : IDisposable
    {
        public readonly string root = Path.Combine(Path.GetTempPath(), "game-" + Guid.NewGuid().ToString("N"));

        public Folder() => Environment.SetEnvironmentVariable("GAME_DATA_PATH", Path.Combine(root, "Data"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("GAME_DATA_PATH", null);
            if (Directory.Exists(root)) Directory.Delete(root, true);
        }
    }

    static T Add<T>(string name, Transform parent, params Type[] with) where T : Component
    {
        var go = new GameObject(name, with);
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }


    // A quad whose first two corners are painted red, as the wall meshes mark the vertices that tile.
    static Mesh Quad()
    {
        var m = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up, Vector3.one } };
        m.uv = new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one };
        m.colors32 = new Color32[] { Color.red, Color.red, Color.white, Color.white };
        return m;
    }

    // A panel whose first child lays out six rows, each a Text with its key Image.
    static RectTransform Rows(string name, Transform parent)
    {
        var panel = Add<RectTransform>(name, parent, typeof(RectTransform));
        var grid = Add<GridLayoutGroup>("grid", panel, typeof(RectTransform));
        for (int i = 0; i < 6; i++) Add<Image>("key", Add<Text>("row" + i, grid.transform).transform);
        return panel;
    }
}
