using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Issue 14: building a PC by hand (slots, cables, power, the switch, wear), its operating system and apps.
public class ComputerJobTests : TestBase
{
    // Holding a part over its slot shows where it goes and a click fits it; the power supply's cable
    // waits until the motherboard brings its connector; the switch starts the finished machine.
    [Fact]
    public void AssemblingAPcFitsEachHeldPartLaysItsCablesAndTheSwitchStartsIt()
    {
        var pc = new Pc(psuWatt: 500);
        Text row = pc.scene.descriptor.descr_pivot.GetChild(0).GetChild(0).GetComponent<Text>();
        pc.Hold(pc.Part<PowerBlock>());
        pc.scene.LookAt(pc.Slot<PowerBlock>());
        EngineLoop.Step();
        Assert.Equal(Language.ReadSentence(182), row.text);
        pc.Fit();
        Assert.Null(pc.scene.player.GetCurrentItem());
        Assert.Same(pc.block.transform, pc.block.pwblock.transform.parent);
        Assert.Equal(0, pc.block.wireRenderer.sharedMesh.vertexCount);
        pc.Fit<MotherBoard>();
        // Two ends, resolution 4: 4 + 1 rings of the pattern's 4 points.
        Assert.Equal(20, pc.block.wireRenderer.sharedMesh.vertexCount);
        foreach (var t in Pc.Parts.Skip(2)) pc.Fit(t);
        Assert.True(pc.block.IsWorking(out _));
        pc.Switch();
        Assert.True(pc.block.runned);
        Assert.Equal(2f, pc.block.compPower.procCoeff);
        GameScene.AssertNoErrors();
    }

    // The switch refuses a machine with a part missing (7203) and one drawing more than its supply (7202).
    [Fact]
    public void TheSwitchRefusesAMissingPartAndTooLittlePower()
    {
        var pc = new Pc(psuWatt: 300);
        foreach (var t in Pc.Parts.Take(5)) pc.Fit(t);
        pc.Switch();
        Assert.False(pc.block.runned);
        Assert.Equal(Language.ReadSentence(7203), pc.errorText);
        EngineLoop.Run(2.5f);
        pc.Fit<Hdd>();
        pc.Switch();
        Assert.False(pc.block.runned);
        Assert.Equal(Language.ReadSentence(7202), pc.errorText);
        GameScene.AssertNoErrors();
    }

    // Hours of use wear the fitted parts: a worn CPU slows the machine, a worn-out one stops it starting;
    // a part taken out shows its wear to a player holding the click on it.
    [Fact]
    public void PartsWearWithUseAndTheirWearCanBeInspected()
    {
        var pc = new Pc(psuWatt: 500);
        foreach (var t in Pc.Parts) pc.Fit(t);
        pc.Switch();
        pc.block.MakeOldTick(350);
        Assert.InRange(pc.block.compPower.procCoeff, 1.35f, 1.45f);
        var ram = pc.block.rams[0];
        pc.scene.LookAt(ram);
        EngineLoop.Press(Controls.MouseHit);
        EngineLoop.Step();
        EngineLoop.Release(Controls.MouseHit);
        EngineLoop.Step();
        Assert.Null(ram.GetComponent<TechnicItem>().currentAttachment);
        Assert.False(pc.block.runned);
        EngineLoop.Press(Controls.MouseHit);
        EngineLoop.Run(1.2f);
        EngineLoop.Release(Controls.MouseHit);
        Assert.Equal("~86%", pc.scene.loader.wearTearDrawer.text);

        pc.block.MakeOldTick(100);
        pc.Hold(ram);
        pc.scene.LookAt(pc.Slot<Ram>());
        EngineLoop.Step();
        pc.Fit();
        pc.Switch();
        Assert.False(pc.block.runned);
        Assert.Equal(Language.ReadSentence(7203), pc.errorText);
        GameScene.AssertNoErrors();
    }

    // Entering the running PC (Interact on its monitor) shows the desktop; an app's window opens from its
    // icon, is dragged no further than the screen's edge, rolls up to the taskbar and back, goes
    // fullscreen and closes; a deletion in progress keeps the player in (216) until it ends.
    [Fact]
    public void EnteringThePcShowsTheDesktopWhoseWindowsOpenMoveRollUpGoFullscreenAndClose()
    {
        var pc = new Pc(psuWatt: 500);
        var os = new Os(pc);
        Assert.True(os.os.enabled);
        Assert.True(pc.scene.player.busier.IsBusy(ItemBusy.Computer));
        var icons = os.os.appPivot.Cast<Transform>().Where(x => x.gameObject.activeSelf).ToArray();
        Assert.Equal(4, icons.Length);
        Click(icons[1]);
        var wnd = os.os.cachedApps[0].window;
        EngineLoop.Run(0.2f);
        Assert.True(wnd.gameObject.activeSelf);
        Assert.Equal(Vector3.one, wnd.transform.localScale);
        Assert.Equal(1, os.os.panelAppPivot.childCount);

        var drag = wnd.GetComponentInChildren<ComputerWindow.ComputerBorders.DragBar>();
        UnityEngine.EventSystems.ExecuteEvents.Execute(drag.gameObject, new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(30, 0) }, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
        Assert.Equal(30, wnd.transform.localPosition.x, 3);
        UnityEngine.EventSystems.ExecuteEvents.Execute(drag.gameObject, new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(1000, 0) }, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
        Assert.Equal(100, wnd.transform.localPosition.x, 3);

        Click(wnd.transform.Find("borders/rollup"));
        EngineLoop.Run(0.2f);
        Assert.False(wnd.gameObject.activeSelf);
        Click(os.os.panelAppPivot.GetChild(0));
        EngineLoop.Run(0.2f);
        Assert.True(wnd.gameObject.activeSelf);
        Click(wnd.transform.Find("borders/fullscreen"));
        Assert.True((bool)typeof(ComputerWindow).GetField("fullscreen", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(wnd));
        Click(wnd.transform.Find("borders/exit"));
        EngineLoop.Run(0.2f);
        Assert.False(wnd.gameObject.activeSelf);
        Assert.Equal(0, os.os.panelAppPivot.childCount);

        os.os.Delete(new OSInterface.WaitData(os.os.cachedApps[0]));
        Click(os.leave);
        EngineLoop.Step();
        Assert.True(os.os.mainPivot.gameObject.activeSelf);
        var box = os.os.wndPivot.GetComponentsInChildren<NotifyBox>().Single();
        Assert.Equal(Language.ReadSentence(216), box.text.text);
        Click(box.ok);
        EngineLoop.Run(2.7f);
        Assert.Equal(3, os.os.appPivot.Cast<Transform>().Count(x => x.gameObject.activeSelf));
        Click(os.leave);
        EngineLoop.Step();
        Assert.False(os.os.mainPivot.gameObject.activeSelf);
        Assert.False(os.os.enabled);
        Assert.False(pc.scene.player.busier.IsBusy(ItemBusy.Computer));
        GameScene.AssertNoErrors();
    }

    // The app store (cachedApps[2]) lists every app: buying by card refuses an empty card (153), then the
    // bought app installs after its download time, a download can be cancelled, an installed app is
    // deleted, and a native one refuses deletion (154).
    [Fact]
    public void TheAppStoreBuysInstallsCancelsAndDeletesApps()
    {
        var pc = new Pc(psuWatt: 500);
        var os = new Os(pc);
        var apps = os.os.cachedApps;
        (apps[3].price, apps[1].native) = (50, true);
        Click(os.os.appPivot.GetChild(0));
        EngineLoop.Run(0.2f);
        Click(os.Row(apps[3], "label/buy"));
        var box = os.os.wndPivot.GetComponentsInChildren<NotifyBox>().Single();
        Assert.Equal(Language.ReadSentence(153), box.text.text);
        Click(box.ok);
        pc.scene.money.AddMoney(60, PayType.Card);
        Click(os.Row(apps[3], "label/buy"));
        EngineLoop.Step();
        Assert.Equal(new[] { apps[3] }, os.os.buyedApps);
        Assert.Equal("10$", pc.scene.money.GetCardMoney());
        Click(os.Row(apps[3], "label/buy"));
        EngineLoop.Step();
        Click(os.Row(apps[3], "progressBar/cancel"));
        EngineLoop.Run(3);
        Assert.False(os.os.HasOnDisk(apps[3]));
        Click(os.Row(apps[3], "label/buy"));
        EngineLoop.Run(3);
        Assert.True(os.os.HasOnDisk(apps[3]));
        Click(os.os.appPivot.Cast<Transform>().First(x => x.GetComponent<Image>().sprite == apps[3].sprite));
        Click(os.store.transform.Find("layout").GetChild(0));
        EngineLoop.Step();
        Click(os.Row(apps[3], "label/buy"));
        EngineLoop.Run(3);
        Assert.False(os.os.HasOnDisk(apps[3]));
        Click(os.Row(apps[1], "label/buy"));
        Assert.Equal(Language.ReadSentence(154), os.os.wndPivot.GetComponentsInChildren<NotifyBox>().Last().text.text);
        Assert.True(os.os.HasOnDisk(apps[1]));
        GameScene.AssertNoErrors();
    }

    // A click as the EventSystem sends it, at the middle of the element.
    static void Click(Component c)
    {
        var rect = (RectTransform)c.transform;
        var data = new UnityEngine.EventSystems.PointerEventData(null) { button = UnityEngine.EventSystems.PointerEventData.InputButton.Left, position = rect.TransformPoint(rect.rect.center) };
        UnityEngine.EventSystems.ExecuteEvents.Execute(c.gameObject, data, UnityEngine.EventSystems.ExecuteEvents.pointerDownHandler);
        UnityEngine.EventSystems.ExecuteEvents.Execute(c.gameObject, data, UnityEngine.EventSystems.ExecuteEvents.pointerUpHandler);
    }

    // The computer's screen as the game scene holds it (a 400 x 300 screen with the desktop, window and
    // taskbar pivots, the notice and question templates, a leave button wired to OSInterface.Leave, app 0
    // with a window), a table holding the assembled PC with its keyboard, mouse and monitor, and the
    // player entering it through the monitor.
    public class Os
    {
        public readonly OSInterface os;
        public readonly label leave;
        public readonly AppStore store;

        // The store's row for the app (found by its icon), or the part of it at path.
        public Transform Row(DiskData.AppWrapper app, string path) =>
            store.appPivot.Cast<Transform>().Last(x => x.Find("ico").GetComponent<Image>().sprite == app.sprite).Find(path);

        public Os(Pc pc)
        {
            var l = pc.scene.loader;
            l.borders = l.bar = l.exit = l.fullscreen = l.rollup = Resources.Load<Sprite>("ui");
            var root = new GameObject("os", typeof(RectTransform));
            root.SetActive(false);
            os = root.AddComponent<OSInterface>();
            root.AddComponent<AudioSource>();
            var screen = Child<Canvas>("screen", root.transform);
            screen.gameObject.AddComponent<GraphicRaycaster>();
            os.mainPivot = os.mainrect = Rect(screen.transform, 400, 300);
            os.wallpaperImage = Child<Image>("wallpaper", screen.transform);
            os.appPivot = Rect(screen.transform, 400, 300, "apps");
            os.wndPivot = Rect(screen.transform, 400, 300, "windows");
            os.panelAppPivot = Rect(screen.transform, 400, 20, "taskbar");
            os.fullscreen = Rect(screen.transform, 400, 300, "fullscreen");
            os.contextmenu = Rect(screen.transform, 60, 20, "context");
            os.contextmenu.gameObject.AddComponent<CanvasGroup>();
            Rect(os.contextmenu, 60, 20, "lines");
            Child<Text>("text", Child<label>("line", os.contextmenu).transform);
            os.contextmenu.gameObject.SetActive(false);
            os.fitter = screen.gameObject.AddComponent<AspectRatioFitter>();
            leave = Child<label>("leave", screen.transform);
            leave.gameObject.AddComponent<Image>();
            leave.OnClick.AddListener(os.Leave);
            os.exitcurve = os.opencurve = os.rollupcurve = AnimationCurve.Linear(0, 0, 1, 1);
            os.testsprite = new[] { Resources.Load<Sprite>("panel") };
            os.cachedWalls = new[] { new DiskData.WallPaper { image = Resources.Load<Sprite>("wall") } };
            var templates = Child<Transform>("templates", root.transform);
            templates.gameObject.SetActive(false);
            var icon = Child<label>("icon", templates);
            icon.gameObject.AddComponent<Image>();
            Child<Text>("name", icon.transform);
            os.appPref = icon.gameObject;
            os.nfbox = Window(templates, "notice", true);
            var notice = os.nfbox.gameObject.AddComponent<NotifyBox>();
            notice.text = Child<Text>("text", notice.transform);
            notice.ok = Child<label>("ok", notice.transform);
            notice.ok.gameObject.AddComponent<Image>();
            notice.locker = Child<RectTransform>("locker", notice.transform);
            notice.ntfyCurve = os.exitcurve;
            os.selbox = Window(templates, "question", true);
            os.cachedApps = Enumerable.Range(0, 7).Select(i => new DiskData.AppWrapper { size = 10, name = 1000 + i, sprite = Resources.Load<Sprite>("app" + i) }).ToArray();
            os.cachedApps[0].window = Window(os.wndPivot, "app0", false);
            os.cachedApps[2].window = Window(os.wndPivot, "store", false);
            store = os.cachedApps[2].window.gameObject.AddComponent<AppStore>();
            store.appPivot = Rect(store.transform, 200, 100, "apps");
            store.layout = Rect(store.transform, 200, 10, "layout");
            store.layoutPref = Button(store.transform, "tab").transform;
            var row = Rect(store.transform, 200, 100, "row");
            Child<Image>("ico", row);
            Child<Text>("name", row);
            var labels = Rect(row, 200, 100, "label");
            Child<Text>("size", labels);
            Child<Text>("state", labels);
            Button(labels, "buy");
            var bar = Rect(row, 200, 100, "progressBar");
            Child<Image>("bar", bar);
            Child<Text>("state", bar);
            Button(bar, "cancel");
            bar.gameObject.SetActive(false);
            store.appPref = row.gameObject;
            row.gameObject.SetActive(false);
            store.layoutPref.gameObject.SetActive(false);
            os.buyedApps = new System.Collections.Generic.List<DiskData.AppWrapper>();
            root.SetActive(true);
            EngineLoop.Step();

            foreach (var t in Pc.Parts) pc.Fit(t);
            pc.block.hdds[0].diskDat = new DiskData(500);
            pc.Switch();
            var club = pc.block.gameObject.AddComponent<PcClub>();
            pc.block.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            var table = new GameObject("table").AddComponent<ComputerTable>();
            Set(table, "foodPositions_t", new Transform[0]);
            var keyboard = Box(table.transform, Vector3.zero, 0.1f).gameObject.AddComponent<KeyboardClub>();
            var mouse = Box(table.transform, Vector3.zero, 0.1f).gameObject.AddComponent<MouseClub>();
            var monitor = Box(table.transform, new Vector3(-0.8f, 1.3f, 0.5f), 0.1f).gameObject.AddComponent<MonitorClub>();
            var display = Scenery.Box("display", Vector3.one * 0.1f, Vector3.zero);
            display.transform.SetParent(monitor.transform, false);
            display.sharedMaterial = new Material(Shader.Find("screen"));
            var enter = Box(monitor.transform, monitor.transform.position, 0.3f).gameObject.AddComponent<MonitorEnter>();
            enter.gameObject.layer = 0;
            EngineLoop.Step();
            (table.pc, table.keyboard, table.mouse, table.monitor) = (club, keyboard, mouse, monitor);
            typeof(ComputerItem).GetField("mytable", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(monitor, table);
            EngineLoop.Step();
            l.steamHelp = true;
            pc.scene.LookAt(enter);
            EngineLoop.Press(Controls.Interact);
            EngineLoop.Step();
            EngineLoop.Release(Controls.Interact);
            EngineLoop.Step();
        }

        static RectTransform Rect(Transform parent, float w, float h, string name = "rect")
        {
            var r = Child<RectTransform>(name, parent);
            r.sizeDelta = new Vector2(w, h);
            return r;
        }

        // A label with its Image and its Text.
        static label Button(Transform parent, string name)
        {
            var b = Child<label>(name, parent);
            b.gameObject.AddComponent<Image>();
            Child<Text>("text", b.transform);
            return b;
        }

        // A 200 x 100 window with its Image; templates are destroyable copies.
        static ComputerWindow Window(Transform parent, string name, bool destroyable)
        {
            var w = Rect(parent, 200, 100, name);
            w.gameObject.AddComponent<Image>();
            var wnd = w.gameObject.AddComponent<ComputerWindow>();
            wnd.destroyable = destroyable;
            if (!destroyable) w.gameObject.SetActive(false);
            return wnd;
        }

        // A box collider on the Ignore Raycast layer (what the table's slots and its items are).
        static BoxCollider Box(Transform parent, Vector3 position, float size)
        {
            var b = Child<BoxCollider>("box", parent);
            b.transform.position = position;
            b.size = Vector3.one * size;
            b.gameObject.layer = 2;
            return b;
        }
    }

    // A PC case (code 50) in front of the player with a slot per part along its width and a switch,
    // and a prefab per part whose locpos is its slot; the power supply carries a cable to connector 1
    // of the motherboard.
    public class Pc
    {
        public static readonly Type[] Parts = { typeof(PowerBlock), typeof(MotherBoard), typeof(Cpu), typeof(Gpu), typeof(Ram), typeof(Hdd) };
        public readonly GameScene scene;
        public readonly PCBlock block;
        readonly TehnicCollision[] slots;

        public string errorText => scene.errors.GetComponent<Text>().text;

        public Pc(int psuWatt, Action<GameScene> setup = null)
        {
            for (int i = 0; i < Parts.Length; i++) Prefab(i, psuWatt);
            scene = GameScene.Build(setup: setup);
            scene.loader.wearTearProgressBar = Child<Image>("progress", Child<RectTransform>("wear", scene.canvas.transform));
            scene.loader.wearTearDrawer = Child<Text>("drawer", Child<RectTransform>("wearText", scene.canvas.transform));
            scene.loader.wearTearPrecision = Child<Text>("precision", scene.loader.wearTearDrawer.transform.parent);
            scene.loader.eruditFunc = AnimationCurve.Linear(0, 0.02f, 1, 0.02f);

            var root = new GameObject("pc");
            root.SetActive(false);
            root.transform.position = new Vector3(0, 1.6f, 1.2f);
            var tech = root.AddComponent<TechnicItem>();
            tech.notitem = true;
            tech.code = 50;
            tech.mats = new Material[0];
            Set(tech, "cntPoses", Array.CreateInstance(typeof(TechnicItem).GetNestedType("ConnectParent", BindingFlags.NonPublic), 0));
            block = root.AddComponent<PCBlock>();
            block.wireRenderer = Child<MeshFilter>("cables", root.transform);
            block.wireCreator = Child<BezierWire>("wire", root.transform);
            block.wireCreator.filter = block.wireCreator.gameObject.AddComponent<MeshFilter>();
            block.wireCreator.pattern = Ring();
            block.wireCreator.takePoints = 4;
            block.wireCreator.points = new[] { Point(block.wireCreator.transform), Point(Child<Transform>("end", block.wireCreator.transform)) };
            slots = Parts.Select((t, i) =>
            {
                var slot = Child<TehnicCollision>("slot" + i, root.transform);
                slot.transform.localPosition = SlotPos(i);
                slot.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.15f;
                slot.handed = true;
                slot.code = i + 1;
                return slot;
            }).ToArray();
            var sw = Child<Switcher>("switch", root.transform);
            sw.transform.localPosition = new Vector3(0, -0.5f, 0);
            sw.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            root.SetActive(true);
            EngineLoop.Step();
        }

        static Vector3 SlotPos(int i) => new Vector3(-0.75f + i * 0.3f, 0, 0);

        public TehnicCollision Slot<T>() => slots[Array.IndexOf(Parts, typeof(T))];

        public PCPart Part<T>() => Part(typeof(T));

        public PCPart Part(Type t)
        {
            var part = (PCPart)scene.loader.CreateItem(200 + Array.IndexOf(Parts, t)).GetComponent(t);
            part.transform.position = new Vector3(0, 0.8f, 0.9f);
            return part;
        }

        // Looks at the part and takes it (Interact), waiting for it to reach the hand.
        public void Hold(Component part)
        {
            scene.LookAt(part);
            EngineLoop.Press(Controls.Interact);
            EngineLoop.Step();
            EngineLoop.Release(Controls.Interact);
            Assert.True(EngineLoop.RunUntil(() => scene.player.GetCurrentItem() == part.GetComponent<Item>() && !part.GetComponent<Item>().started, 2));
        }

        // Clicks (MouseHit) on the slot the camera looks at.
        public void Fit()
        {
            EngineLoop.Press(Controls.MouseHit);
            EngineLoop.Step();
            EngineLoop.Release(Controls.MouseHit);
            EngineLoop.Step();
        }

        public void Fit<T>() => Fit(typeof(T));

        public void Fit(Type t)
        {
            Hold(Part(t));
            scene.LookAt(slots[Array.IndexOf(Parts, t)]);
            EngineLoop.Step();
            Fit();
        }

        // Interact on the case's switch; the refusal shows a frame later.
        public void Switch()
        {
            scene.LookAt(block.transform.Find("switch"));
            EngineLoop.Press(Controls.Interact);
            EngineLoop.Step();
            EngineLoop.Release(Controls.Interact);
            EngineLoop.Run(0.1f);
        }

        // Part i: item 200 + i for slot code i + 1; CPU 100 W, GPU 150 W, RAM and HDD 30 W each. The RAM
        // is put in and taken out by hand and shows its wear.
        static void Prefab(int i, int psuWatt)
        {
            var item = GameScene.Item(200 + i);
            var tech = item.gameObject.AddComponent<TechnicItem>();
            tech.parentcode = 50;
            tech.code = i + 1;
            tech.locpos = SlotPos(i);
            var part = (PCPart)item.gameObject.AddComponent(Parts[i]);
            switch (part)
            {
                case PowerBlock p:
                    p.powerWatt = psuWatt;
                    var wire = item.gameObject.AddComponent<WireConnected>();
                    wire.locPoints = new[] { Point(Child<Transform>("plug", item.transform)) };
                    wire.connectId = new[] { 1 };
                    wire.wirePattern = new[] { Ring() };
                    wire.resolution = new[] { 4 };
                    wire.tangentLen = new[] { 0.1f };
                    break;
                case MotherBoard m:
                    Child<Transform>("__1", item.transform).localPosition = new Vector3(0.3f, 0.1f, 0);
                    break;
                case Cpu c:
                    c.watt = 100;
                    c.cpuCoeff = 2;
                    c.needHeatResistCoeff = 1;
                    break;
                case Gpu g:
                    g.watt = 150;
                    g.gpuCoeff = 2;
                    Set(g, "pclod", new PCLod { defMeshes = new MeshFilter[0], pcMeshes = new MeshFilter[0] });
                    break;
                case Ram r:
                    r.watt = 30;
                    r.ramCf = 1;
                    r.memorySizeGb = 8;
                    tech.usedTag = Tags.handput;
                    tech.examineWear = true;
                    break;
                case Hdd h:
                    h.watt = 30;
                    h.memorySizeGb = 500;
                    break;
            }
        }

        // A ring of 4 points (the pattern takes half the mesh's vertices) for the cables' cross-section.
        static WireConnected.PatternMesh Ring()
        {
            var v = Enumerable.Range(0, 8).Select(k => Quaternion.Euler(0, 0, k * 90) * Vector3.right * 0.01f).ToArray();
            var mesh = new Mesh { vertices = v, colors32 = v.Select(_ => (Color32)Color.black).ToArray() };
            return new WireConnected.PatternMesh { start = mesh, end = mesh };
        }

        static BezierWire.Point Point(Transform t) => new BezierWire.Point { trans = t };
    }

    static T Child<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
