using System;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Building a PC by hand (slots, cables, power, the switch, wear), its operating system and apps.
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

    // A game with an assembled, working PC is saved and loaded through the menu: the parts come back
    // fitted in the same slots of the case, and the switch starts the PC.
    [Fact]
    public void ASavedPcLoadsWithItsPartsFittedAndStarts()
    {
        using var folder = new GameScene.Folder();
        Scenes.Register();
        GameScene loaded = null;
        GameScene.Register(s => { Pc.Computer(); loaded = s; });
        SceneData.SetTransferData(150, new Club.Saves.SceneSaveData { name = "pc" });
        var pc = new Pc(psuWatt: 500, item: true);
        foreach (var t in Pc.Parts) pc.Fit(t);
        pc.Switch();
        Assert.True(pc.block.runned);
        pc.scene.saves.Save();

        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        EngineLoop.Run(0.2f);
        GameScene.Click(GameObject.Find("Canvas/menuRoot").transform.GetChild(2).gameObject);
        GameScene.Click(GameObject.Find("monitorCanvas/loadGame/list").transform.GetChild(1).GetChild(0).gameObject);
        EngineLoop.Run(1);
        var block = UnityEngine.Object.FindObjectOfType<PCBlock>();
        for (int i = 0; i < Pc.Parts.Length; i++)
        {
            var part = block.GetComponentInChildren(Pc.Parts[i]).transform;
            Assert.Equal((block.transform, block.transform.Find("slot" + i).localPosition), (part.parent, part.localPosition));
        }
        loaded.LookAt(block.transform.Find("switch"));
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.1f);
        Assert.True(block.runned);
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

    // Entering the running PC (Interact on its monitor) shows the desktop with the apps of the disk
    // that the drive made during play started with; an app's window opens from its icon, is dragged
    // no further than the screen's edge, rolls up to the taskbar and back, goes fullscreen and
    // closes; a deletion in progress keeps the player in (216) until it ends.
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
        os.Open(apps[3]);
        Click(os.store.transform.Find("layout").GetChild(0));
        EngineLoop.Step();
        Click(os.Row(apps[3], "label/buy"));
        EngineLoop.Run(3);
        Assert.False(os.os.HasOnDisk(apps[3]));
        Click(os.Row(apps[1], "label/buy"));
        Assert.Equal(Language.ReadSentence(154), os.Notice);
        Assert.True(os.os.HasOnDisk(apps[1]));
        GameScene.AssertNoErrors();
    }

    // The antivirus (app 6) locks its checks without a licence; a tier is bought by card (8819 when the
    // card can't pay) and replacing the active one asks first (240); a quick scan of a badly infected
    // disk only advises the full one (266), which clears the disks; its report is saved with the disk.
    [Fact]
    public void TheAntivirusSellsLicencesByCardAndItsFullScanClearsTheDisks()
    {
        AntivirusApp app = null;
        var pc = new Pc(psuWatt: 500);
        var os = new Os(pc, o => app = Antivirus(o));
        var page = app.transform.GetChild(0);
        var antivirus = os.os.GetComponent<Antivirus>();
        os.os.disks[0].virusCoeff = 0.9f;
        os.Open(os.os.cachedApps[6]);
        Click(page.Find("mainPage/checking"));
        Assert.False(page.Find("verifyPage").gameObject.activeSelf);
        Click(page.Find("mainPage/buy"));
        Click(page.Find("buyLicensePage/low/buy"));
        Assert.Equal(Language.ReadSentence(8819), os.Notice);
        pc.scene.money.AddMoney(100, PayType.Card);
        Click(page.Find("buyLicensePage/low/buy"));
        Assert.Equal(235, antivirus.currentLic.name);
        foreach (var yes in new[] { false, true })
        {
            Click(page.Find("buyLicensePage/mid/buy"));
            var question = os.os.wndPivot.GetComponentsInChildren<SelectBox>().Single();
            Assert.Equal(Language.ReadSentence(240), question.text.text);
            Click(yes ? question.ok : question.cancel);
            EngineLoop.Run(0.2f);
            Assert.Equal(yes ? 236 : 235, antivirus.currentLic.name);
        }
        Assert.Equal("35$", pc.scene.money.GetCardMoney());

        Click(page.Find("buyLicensePage/back"));
        Click(page.Find("mainPage/checking"));
        Click(page.Find("verifyPage/fast"));
        EngineLoop.Run(3.2f);
        var result = page.Find("checkPage/progressText").GetComponent<Text>();
        Assert.Equal(Language.ReadSentence(266), result.text);
        Assert.Equal(0.9f, os.os.disks[0].virusCoeff);
        Click(page.Find("checkPage/cancel"));
        Click(page.Find("mainPage/checking"));
        Click(page.Find("verifyPage/total"));
        EngineLoop.Run(9.2f);
        Assert.StartsWith(Language.ReadSentence(261), result.text);
        Assert.Equal(0, os.os.disks[0].virusCoeff);

        // The scan's report is the app's data on the disk: it is saved and loaded back with it.
        var saved = JsonConvert.SerializeObject(DiskData.SaveData.GetData(os.os.disks[0]), Club.Saves.Save.Saver.settings);
        var disk = JsonConvert.DeserializeObject<DiskData.SaveData>(saved, Club.Saves.Save.Saver.settings).UploadData();
        disk.EditAppData<AntivirusData>(os.os.cachedApps[6], x => { Assert.NotEmpty(x.reports); return x; });
        GameScene.AssertNoErrors();
    }

    // The cleaner (app 6) removes the disks' junk, a tenth of a second per Gb, and reports it; hiding
    // its window mid-clean stops it (274) and keeps the junk.
    [Fact]
    public void TheCleanerRemovesTheJunkAndReportsIt()
    {
        FCleanerApp app = null;
        var pc = new Pc(psuWatt: 500);
        var os = new Os(pc, o => app = Cleaner(o));
        var page = app.transform.GetChild(0);
        os.os.disks[0].AddJunk(25);
        os.Open(os.os.cachedApps[6]);
        Click(page.Find("clean"));
        EngineLoop.Run(1);
        Click(app.transform.Find("borders/rollup"));
        EngineLoop.Run(0.3f);
        Assert.Equal(Language.ReadSentence(274), os.Notice);
        Assert.Equal(25, os.os.disks[0].junk);
        os.Open(os.os.cachedApps[6]);
        Click(page.Find("clean"));
        EngineLoop.Run(2.4f);
        Assert.Equal(25, os.os.disks[0].junk);
        EngineLoop.Run(0.2f);
        Assert.Equal(Language.ReadSentence(276) + " 25 Gb", page.Find("endText").GetComponent<Text>().text);
        Assert.Equal(0, os.os.disks[0].junk);
        GameScene.AssertNoErrors();
    }

    // My computer (app 6) shows the disk's free space and size, lists the PC's parts under a device row
    // (pushing the rows below down) and sets the wallpaper picked in its preferences.
    [Fact]
    public void MyComputerShowsTheDiskSpaceTheDevicesAndSetsTheWallpaper()
    {
        DesktopApp app = null;
        var pc = new Pc(psuWatt: 500);
        var os = new Os(pc, o => app = MyComputer(o));
        os.Open(os.os.cachedApps[6]);
        var drive = app.drivePivot.GetChild(0);
        Assert.Equal(Language.ReadSentence(159) + " (C:)", drive.GetChild(0).GetComponent<Text>().text);
        Assert.Equal(40 / 500f, drive.GetChild(1).GetChild(0).GetComponent<Image>().fillAmount, 4);
        Assert.Equal(string.Join(" ", Language.ReadSentence(161), 460, Language.ReadSentence(163), Language.ReadSentence(162), 500, Language.ReadSentence(163)),
            drive.GetChild(2).GetComponent<Text>().text);

        Click(app.lbPivot.GetChild(1));
        var rows = app.deviceLabel.transform.parent.Cast<Transform>().Where(x => x.gameObject.activeSelf).ToArray();
        var gpuRow = rows[2].localPosition.y;
        Click(rows[1].GetChild(0));
        Assert.Equal("CPU", rows[1].GetChild(4).GetChild(0).GetComponent<Text>().text);
        Assert.Equal(gpuRow - 21, rows[2].localPosition.y, 3);

        Click(app.lbPivot.GetChild(2));
        Assert.Same(os.os.cachedWalls[0].image, app.previewImage.sprite);
        // Each wallpaper loaded is put first in the strip: child 0 is the second.
        Click(app.phview.transform.GetChild(0).GetChild(0));
        Assert.Same(os.os.cachedWalls[1], os.os.disks[0].wallpaper);
        Assert.Same(os.os.cachedWalls[1].image, os.os.wallpaperImage.sprite);
        GameScene.AssertNoErrors();
    }

    // The benchmark (app 6) plays its video at the frame rate ComputerPower.CalculateFps gives the PC
    // for the game's needs: the CPU (2), hot without a cooler, runs at half over the game's 1 (6.5 ms),
    // the GPU 2 over 1 (3.25 ms), the RAM 0.2 ms: 100 FPS. So hot, it also stalls for about 0.1 s
    // every half second, and the readout shows 67.
    [Fact]
    public void TheBenchmarkShowsTheFpsThePcGivesTheGame()
    {
        var pc = new Pc(psuWatt: 500);
        var os = new Os(pc, o => Benchmark(o));
        var app = os.os.cachedApps[6];
        os.Open(app);
        EngineLoop.Run(1);
        var fps = app.window.transform.GetChild(0).Find("fps").GetComponent<Text>();
        Assert.Equal("Benchmark test: <size=24>67 FPS</size>", fps.text);
        GameScene.AssertNoErrors();
    }

    // The store app (app 6): a new account's name needs 4 letters (213) and must be new, and there are
    // at most 20 (214); the first made is entered. Its game is bought by card (8819 when the card can't
    // pay) and installed from the library when it fits the disk (215).
    [Fact]
    public void TheStoreAppMakesAccountsSellsAGameByCardAndInstallsIt()
    {
        SteamApp app = null;
        var pc = new Pc(psuWatt: 500);
        var os = new Os(pc, o => app = Store(o));
        var shop = os.os.GetComponent<SteamShop>();
        var chooser = app.accChoose.transform.GetChild(0);
        void Tab(int i)
        {
            Click(app.upLabelPref.transform.parent.GetChild(i + 1));
            EngineLoop.Step();
        }
        void Create(string name)
        {
            Click(chooser.GetChild(2));
            chooser.Find("accNameWindow").GetComponentInChildren<InputField>().text = name;
            Click(chooser.Find("accNameWindow/create"));
        }
        os.Open(os.os.cachedApps[6]);
        Tab(2);
        Click(app.enterNewAcc[0]);
        Create("abc");
        Assert.Equal(Language.ReadSentence(213), os.Notice);
        Create("alice");
        Create("alice");
        Assert.Equal(Language.ReadSentence(214), os.Notice);
        for (int i = 1; i < 20; i++) shop.RegisterAccount("user" + i);
        Create("bobby");
        Assert.Equal(20, shop.accs.Count);
        Assert.DoesNotContain(shop.accs, a => a.name == "bobby");
        Click(app.accPref.transform.parent.GetChild(1));
        Assert.Same(shop.accs[0], shop.currAcc);
        Assert.Equal("alice", app.pages[2].Find("profileLabel/accYes").GetChild(1).GetComponent<Text>().text);

        Tab(0);
        Click(app.buyPref.transform.parent.GetChild(1).GetChild(1));
        Assert.Equal(Language.ReadSentence(8819), os.Notice);
        pc.scene.money.AddMoney(50, PayType.Card);
        Click(app.buyPref.transform.parent.GetChild(1).GetChild(1));
        EngineLoop.Run(2);
        Assert.True(shop.HasApp(shop.currAcc, shop.cachedSteamApps[0]));
        Assert.Equal("20$", pc.scene.money.GetCardMoney());

        Tab(1);
        var game = shop.cachedSteamApps[0].appwrp;
        os.os.disks[0].AddJunk(455);
        Click(app.gamePrefNoInst.transform.parent.GetChild(2).Find("install/button"));
        Assert.Equal(Language.ReadSentence(215), os.Notice);
        os.os.disks[0].RemoveJunk(455);
        Click(app.gamePrefNoInst.transform.parent.GetChild(2).Find("install/button"));
        EngineLoop.Run(2.9f);
        Assert.False(os.os.HasOnDisk(game));
        EngineLoop.Run(0.2f);
        Assert.True(os.os.HasOnDisk(game));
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

        // The newest notice's text.
        public string Notice => os.wndPivot.GetComponentsInChildren<NotifyBox>().Last().text.text;

        // App i's window among the desktop's, holding the app's T; its content is child 0.
        public T App<T>(int i) where T : WindowData
        {
            var w = Window(os.wndPivot, "app" + i, false);
            PhoneScene.N(w.transform, "content~");
            os.cachedApps[i].window = w;
            return w.gameObject.AddComponent<T>();
        }

        // Clicks the app's icon on the desktop; its window has opened after.
        public void Open(DiskData.AppWrapper app)
        {
            Click(os.appPivot.Cast<Transform>().Last(x => x.GetComponent<Image>().sprite == app.sprite));
            EngineLoop.Run(0.2f);
        }

        // apps adds the apps' windows and the objects they rest on before the computer wakes. This
        // screen takes the place of the scene's asleep one (Pc.Computer).
        public Os(Pc pc, Action<Os> apps = null)
        {
            UnityEngine.Object.DestroyImmediate(UnityEngine.Object.FindObjectOfType<OSInterface>().gameObject);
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
            var question = os.selbox.gameObject.AddComponent<SelectBox>();
            (question.text, question.ok, question.cancel) = (PhoneScene.C<Text>(question.transform, "text"), PhoneScene.C<label>(question.transform, "ok!"), PhoneScene.C<label>(question.transform, "cancel!"));
            (question.locker, question.ntfyCurve) = (PhoneScene.N(question.transform, "locker~"), os.exitcurve);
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
            apps?.Invoke(this);
            root.SetActive(true);
            EngineLoop.Step();

            foreach (var t in Pc.Parts) pc.Fit(t);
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

        // item makes the case item 250, which GlobalLoader makes and a save keeps, as the game's items.
        public Pc(int psuWatt, Action<GameScene> setup = null, bool item = false)
        {
            for (int i = 0; i < Parts.Length; i++) Prefab(i, psuWatt);
            // The item is a prefab asset, which never wakes; the scene's case wakes once built.
            var root = item ? GameScene.Item(250).gameObject : new GameObject("pc");
            if (!item) root.SetActive(false);
            root.transform.position = new Vector3(0, 1.6f, 1.2f);
            var tech = root.AddComponent<TechnicItem>();
            tech.notitem = !item;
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
            scene = GameScene.Build(setup: s => { Computer(); setup?.Invoke(s); });
            scene.loader.wearTearProgressBar = Child<Image>("progress", Child<RectTransform>("wear", scene.canvas.transform));
            scene.loader.wearTearDrawer = Child<Text>("drawer", Child<RectTransform>("wearText", scene.canvas.transform));
            scene.loader.wearTearPrecision = Child<Text>("precision", scene.loader.wearTearDrawer.transform.parent);
            scene.loader.eruditFunc = AnimationCurve.Linear(0, 0.02f, 1, 0.02f);
            if (item)
            {
                root = scene.loader.CreateItem(250).gameObject;
                (block, slots) = (root.GetComponent<PCBlock>(), root.GetComponentsInChildren<TehnicCollision>(true));
            }
            root.SetActive(true);
            EngineLoop.Step();
        }

        // The computer's system and its game shop as the game scene holds them, asleep until a PC is
        // entered: a new disk starts with its apps and wallpaper, and a disk is saved and loaded
        // against them.
        public static void Computer()
        {
            var go = new GameObject("os");
            go.SetActive(false);
            var os = go.AddComponent<OSInterface>();
            os.enabled = false;
            os.fitter = go.AddComponent<AspectRatioFitter>();
            os.cachedApps = Enumerable.Range(0, 7).Select(i => new DiskData.AppWrapper { size = 10, name = 1000 + i }).ToArray();
            os.cachedWalls = new[] { new DiskData.WallPaper() };
            os.buyedApps = new System.Collections.Generic.List<DiskData.AppWrapper>();
            go.AddComponent<SteamShop>().cachedSteamApps = new SteamShop.SteamAppWrapper[0];
            go.SetActive(true);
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
                    c.mName = "CPU";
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

    // The antivirus as app 6 with its Antivirus, a SteamShop with no games (for the disk's save) and the
    // phone's wallet it pays through: eight pages under the content, each licence tier with its buy
    // button and service row template.
    static AntivirusApp Antivirus(Os o)
    {
        o.os.gameObject.AddComponent<Antivirus>();
        o.os.gameObject.AddComponent<SteamShop>().cachedSteamApps = new SteamShop.SteamAppWrapper[0];
        Wallet(o.os.transform);
        var app = o.App<AntivirusApp>(6);
        var c = app.transform.GetChild(0);
        foreach (var p in new[] { "mainPage~/buy!", "mainPage~/reports!", "mainPage~/safePayments!", "mainPage~/updating!", "mainPage~/checking!",
            "mainPage~/compState#", "mainPage~/compStateText", "mainPage~/compStateText2", "checkPage~/cancel!/text", "checkPage~/progressBar~/bar#",
            "checkPage~/progressText", "checkPage~/label", "checkPage~/compState#", "verifyPage~/back!", "verifyPage~/fast!", "verifyPage~/total!",
            "safePaymentPage~/back!", "safePaymentPage~/enable!/text", "updatePage~/text", "updatePage~/back!", "reportsPage~/back!",
            "reportsPage~/reportPref~/name", "reportsPage~/reportPref~/date", "licensePage~/back!", "licensePage~/funcPref~/name",
            "licensePage~/funcPref~/tick~", "licensePage~/label", "buyLicensePage~/back!" })
            PhoneScene.N(c, p);
        foreach (var tier in new[] { "low", "mid", "high" })
            foreach (var p in new[] { "buy!/text", "name", "funcPref~/name", "funcPref~/tick~" })
                PhoneScene.N(c, "buyLicensePage~/" + tier + "~/" + p);
        foreach (Transform page in c) page.gameObject.SetActive(false);
        app.licenseButton = PhoneScene.C<label>(c, "license!");
        app.securityStates = Enumerable.Range(0, 3).Select(i => Resources.Load<Sprite>("security" + i)).ToArray();
        app.gravityCurve = AnimationCurve.Linear(0, 0, 1, 1);
        return app;
    }

    // The cleaner as app 6: its report, clean button, progress bar and cancel button.
    static FCleanerApp Cleaner(Os o)
    {
        var app = o.App<FCleanerApp>(6);
        foreach (var p in new[] { "endText", "clean!", "progressBar~/bar#", "cancel!/text" }) PhoneScene.N(app.transform.GetChild(0), p);
        return app;
    }

    // My computer as app 6: three tabs and their pages; the drive row template (name, space bar, free
    // space), the device row template (open arrow, icon, part row template), the wallpaper strip with
    // its markers and the preview; a second wallpaper.
    static DesktopApp MyComputer(Os o)
    {
        var app = o.App<DesktopApp>(6);
        var c = app.transform.GetChild(0);
        o.os.cachedWalls = o.os.cachedWalls.Append(new DiskData.WallPaper { image = Resources.Load<Sprite>("wall1") }).ToArray();
        app.lbPivot = PhoneScene.N(c, "tabs~");
        app.pages = new[] { "drives", "devices", "preferences" }.Select(n => { PhoneScene.N(app.lbPivot, n + "!"); return PhoneScene.N(c, n + "~").gameObject; }).ToArray();
        PhoneScene.N(app.pages[0].transform, "title");
        app.drivePivot = PhoneScene.N(app.pages[0].transform, "list~");
        app.drivePref = Template(app.pages[0].transform, "drive#", "name", "space~/bar#", "free");
        app.deviceLabel = Template(app.pages[1].transform, "device", "open!/arrow~", "ico#", "gap~", "part#/name");
        app.deviceImages = Enumerable.Range(0, 6).Select(i => Resources.Load<Sprite>("device" + i)).ToArray();
        app.phview = PhoneScene.N(app.pages[2].transform, "walls~").gameObject.AddComponent<PhotoViewer>();
        app.phview.selectedIco = PhoneScene.C<Image>(app.phview.transform, "strip~/selected#");
        app.phview.highlightIco = PhoneScene.C<Image>(app.phview.transform, "strip~/highlight#");
        app.previewImage = PhoneScene.C<Image>(app.pages[2].transform, "preview#");
        // Its tabs are found among the active objects as the computer starts: the scene shows it then.
        app.gameObject.SetActive(true);
        return app;
    }

    // An inactive row template under parent with its children, as PhoneScene.N makes them.
    static GameObject Template(Transform parent, string row, params string[] children)
    {
        var t = PhoneScene.N(parent, row);
        foreach (var child in children) PhoneScene.N(t, child);
        t.gameObject.SetActive(false);
        return t.gameObject;
    }

    // The benchmark as app 6: its video player, screen and FPS readout; the game's 10 s video and its
    // needs (CPU and GPU coefficient 1, 4 Gb of RAM).
    static GameApp Benchmark(Os o)
    {
        var app = o.App<GameApp>(6);
        app.gameObject.AddComponent<UnityEngine.Video.VideoPlayer>();
        foreach (var p in new[] { "screen@", "fps" }) PhoneScene.N(app.transform.GetChild(0), p);
        o.os.cachedApps[6].videoclip = new[] { new UnityEngine.Video.VideoClip { length = 10 } };
        o.os.cachedApps[6].specifications = new DiskData.AppSpecifications { cpCf = 1, gpCf = 1, ramGb = 4 };
        return app;
    }

    // The store as app 6 with its SteamShop (one game: 12 Gb, 30$) and the wallet: the top menu's tab
    // template, the shop, library and profile pages with their row templates, the account chooser (a
    // scrolled list, the new-account window) and the purchase overlay.
    static SteamApp Store(Os o)
    {
        var game = new DiskData.AppWrapper { size = 12, price = 30, name = 1100, sprite = Resources.Load<Sprite>("game") };
        o.os.gameObject.AddComponent<SteamShop>().cachedSteamApps = new[] { new SteamShop.SteamAppWrapper { appwrp = game, description = 1101, sp = game.sprite } };
        Wallet(o.os.transform);
        var app = o.App<SteamApp>(6);
        var c = app.transform.GetChild(0);
        app.upmenu = (RectTransform)PhoneScene.N(c, "menu~");
        app.upLabelPref = Template(app.upmenu, "tab!", "text");
        app.pages = new[] { "shop", "library", "profile" }.Select(n => PhoneScene.N(c, n + "~")).ToArray();
        app.buyPref = Template(app.pages[0], "row~", "price", "buy!/tick~", "buy!/text", "ico#", "name", "size", "players", "about");
        var games = PhoneScene.N(app.pages[1], "games~");
        PhoneScene.N(app.pages[1], "empty");
        app.gamePrefInst = Template(games, "installed~", "hours", "gap~", "ico#", "name", "size", "players");
        app.gamePrefNoInst = Template(games, "notInstalled~", "install~/button!", "install~/hours", "download~/cancel!", "download~/bar~/fill#", "download~/state", "ico#", "name", "size", "players");
        for (int i = 0; i < 2; i++) app.gamePrefNoInst.transform.GetChild(i).gameObject.SetActive(false);
        var yes = PhoneScene.N(app.pages[2], "profileLabel~/accYes~");
        foreach (var p in new[] { "title", "name", "gamesLabel~/count", "recentlyLaunched~/title" }) PhoneScene.N(yes, p);
        Template(yes.Find("gamesLabel"), "game#", "name");
        Template(yes.Find("recentlyLaunched"), "game~", "ico#", "name", "hours");
        app.enterNewAcc = new[] { PhoneScene.C<label>(app.pages[2], "profileLabel~/accNo~/enter!") };
        var chooser = PhoneScene.N(c, "accChoose~/panel~");
        foreach (var p in new[] { "title", "close!", "new!", "accNameWindow~/create!", "accNameWindow~/cancel!" }) PhoneScene.N(chooser, p);
        PhoneScene.N(chooser, "accNameWindow~/name~").gameObject.AddComponent<InputField>();
        PhoneScene.N(chooser, "scroll~").gameObject.AddComponent<ScrollRect>();
        app.accPref = Template(PhoneScene.N(chooser, "scroll~/list~"), "acc!", "name");
        app.accChoose = chooser.parent.gameObject;
        app.accChoose.SetActive(false);
        app.onBuy = PhoneScene.N(c, "onBuy~/back#").parent.gameObject;
        PhoneScene.N(app.onBuy.transform, "tick~");
        app.tickAnim = new Texture2D(4, 4, TextureFormat.RGBA32, false);
        return app;
    }

    // The phone's wallet, which pays by card and tells of it in the phone's notifier.
    static void Wallet(Transform parent)
    {
        var r = PhoneScene.N(parent, "phone~");
        r.gameObject.AddComponent<PhoneWallet>();
        var phone = r.gameObject.AddComponent<Phone>();
        phone.phoneTrans = phone.masker = (RectTransform)PhoneScene.N(r, "masker~");
        phone.icos = new Phone.Ico[0];
        phone.notifcurve = AnimationCurve.Linear(0, 0, 1, 1);
        phone.notifier = new Phone.Notifier { main = (RectTransform)PhoneScene.N(r, "notifier~"), image = PhoneScene.C<Image>(r, "notifier~/img#"), text = PhoneScene.C<Text>(r, "notifier~/text") };
    }

    static T Child<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }
}
