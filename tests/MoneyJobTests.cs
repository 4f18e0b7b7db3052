using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Money jobs: paying through the quick menu's wallet or card, the ATM, picking up cash, the shop,
// the vending machine and the gas station.
public class MoneyJobTests : TestBase
{
    // The blur of an opened dialog is static: the next test starts sharp.
    public override void Dispose()
    {
        base.Dispose();
        GaussianBlur.SetIntensity(0, 0);
    }

    // Money.Buy pays from the slot the quick menu has open; with none open it prefers the wallet.
    // Each refusal names its reason on the ErrorHandler.
    [Fact]
    public void BuyPaysFromTheOpenSlotOrShowsWhyItCannot()
    {
        var scene = GameScene.Build();
        GameScene.Tap(KeyCode.Alpha3);
        Assert.False(Buy(scene, 100));
        Assert.Equal(Language.ReadSentence(8804, false), Error(scene));
        GameScene.Tap(KeyCode.Alpha2);
        EngineLoop.Run(2.5f);
        Assert.False(Buy(scene, 401));
        Assert.Equal(Language.ReadSentence(8805, false), Error(scene));
        GameScene.Tap(KeyCode.Alpha2);
        EngineLoop.Run(2.5f);
        Assert.False(Buy(scene, 1000));
        Assert.Equal(Language.ReadSentence(8803, false), Error(scene));
        Assert.True(Buy(scene, 150));
        Assert.Equal(250, scene.money.walletmoney.val);
        Assert.Equal(1, scene.leftMenu.currentid);
        Assert.Equal("250$", scene.leftMenu.text.text);
        GameScene.AssertNoErrors();
    }

    // The ATM opens on Interact within 1.1 m; a deposit moves the typed amount from wallet to card
    // after 2 s, a withdrawal puts it as cash at the gate after 3 s, and the cash goes into the
    // wallet on Interact. Bad amounts, on either side: 296 (not a number, 2 or less), 1700 (more
    // than there is).
    [Fact]
    public void AtmDepositsWithdrawsAndTheCashIsPickedUp()
    {
        var scene = GameScene.Build();
        CashPrefab();
        var atm = Atm(new Vector3(0, 1.6f, 1.0f));
        scene.player.transform.position = new Vector3(0, 0, -0.3f);
        EngineLoop.Step();
        scene.LookAt(atm);
        GameScene.Tap(Controls.Interact);
        Assert.False(atm.canvas.gameObject.activeSelf);
        scene.player.transform.position = Vector3.zero;
        scene.LookAt(atm);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(1);
        Assert.True(atm.canvas.gameObject.activeSelf);
        var form = atm.canvas.transform.Find("putTake").GetChild(0);
        var input = form.Find("summ").GetComponent<InputField>();
        var note = form.Find("text").GetComponent<Text>();
        GameScene.Click(atm.canvas.transform.Find("main/puton").gameObject);
        input.text = "x";
        Assert.Equal("x", input.text);
        GameScene.Click(form.Find("submit").gameObject);
        Assert.Contains(Language.ReadSentence(296, false), note.text);
        input.text = "-401";
        Assert.Equal("401", input.text);
        GameScene.Click(form.Find("submit").gameObject);
        Assert.Contains(Language.ReadSentence(1700, false), note.text);
        input.text = "2";
        GameScene.Click(form.Find("submit").gameObject);
        Assert.Contains(Language.ReadSentence(296, false), note.text);
        input.text = "100";
        GameScene.Click(form.Find("submit").gameObject);
        EngineLoop.Run(1.8f);
        Assert.Equal(0, scene.money.cardmoney.val);
        EngineLoop.Run(0.4f);
        Assert.Equal(300, scene.money.walletmoney.val);
        Assert.Equal(100, scene.money.cardmoney.val);
        GameScene.Click(atm.canvas.transform.Find("main/check").gameObject);
        Assert.Equal(Language.ReadSentence(294, false) + "100$", atm.canvas.transform.Find("balance/text").GetComponent<Text>().text);

        GameScene.Click(atm.canvas.transform.Find("balance/back").gameObject);
        GameScene.Click(atm.canvas.transform.Find("main/withdraw").gameObject);
        input.text = "2";
        GameScene.Click(form.Find("submit").gameObject);
        Assert.Contains(Language.ReadSentence(296, false), note.text);
        input.text = "60";
        GameScene.Click(form.Find("submit").gameObject);
        EngineLoop.Run(2.8f);
        Assert.Null(UnityEngine.Object.FindObjectOfType<MoneyStack>());
        EngineLoop.Run(0.4f);
        var cash = UnityEngine.Object.FindObjectOfType<MoneyStack>();
        Assert.Equal(60, cash.moneyCount);
        Assert.Equal(40, scene.money.cardmoney.val);
        GameScene.Click(atm.canvas.transform.Find("putTake").GetChild(1).Find("take").gameObject);
        EngineLoop.Run(1);
        Assert.False(atm.canvas.gameObject.activeSelf);

        scene.LookAt(cash.GetComponentInChildren<MoneyGetter>());
        EngineLoop.Run(2.5f);
        GameScene.Tap(Controls.Interact);
        Assert.Equal(360, scene.money.walletmoney.val);
        Assert.Equal(Language.ReadSentence(5103, false) + " 60$", Error(scene));
        EngineLoop.Step();
        Assert.True(cash == null);
        GameScene.AssertNoErrors();
    }

    // Interact on a shelf item packs a display copy on the table and hides the shelf item (5100
    // when it does not fit); Interact on the copy puts it back. The terminal refuses an empty table
    // (8802) and a blocked spawn place (8801), else buys through Money.Buy and spawns the items.
    [Fact]
    public void ShopPacksTheTableAndTheTerminalBuysIt()
    {
        GameScene.Item(5);
        GameScene.Item(6).transform.localScale = Vector3.one * 5;
        var scene = GameScene.Build();
        var shop = Shop(new Vector3(1.2f, 0.8f, 0.5f), new Vector3(0, 0, 4));
        var cup = Shelf(shop, 5, new Vector3(0.4f, 1.2f, 0.8f));
        var crate = Shelf(shop, 6, new Vector3(-0.4f, 1.2f, 0.8f));
        var terminal = Add<Terminal>("terminal");
        terminal.transform.position = new Vector3(0, 1.0f, 0.8f);
        terminal.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        terminal.shop = shop;
        terminal.castDistance = 2;
        EngineLoop.Step();
        Interact(scene, terminal);
        Assert.Equal(Language.ReadSentence(8802, false), Error(scene));
        EngineLoop.Run(2.5f);
        Interact(scene, crate);
        Assert.Equal(Language.ReadSentence(5100, false), Error(scene));
        Assert.True(crate.GetComponent<Collider>().enabled);
        Interact(scene, cup);
        Assert.False(cup.GetComponent<Collider>().enabled || cup.GetComponent<Renderer>().enabled);
        var copy = UnityEngine.Object.FindObjectOfType<ToBoxItem>();
        Assert.True(copy.GetComponent<Renderer>().bounds.Intersects(shop.stole.GetComponent<Renderer>().bounds));
        Interact(scene, copy);
        Assert.True(copy == null && cup.GetComponent<Collider>().enabled && cup.GetComponent<Renderer>().enabled);
        Interact(scene, cup);

        var blocker = Scenery.Box("blocker", Vector3.one * 0.3f, shop.spawnPlace.position).gameObject.AddComponent<BoxCollider>();
        EngineLoop.Run(2.5f);
        Interact(scene, terminal);
        Assert.Equal(Language.ReadSentence(8801, false), Error(scene));
        UnityEngine.Object.Destroy(blocker.gameObject);
        Interact(scene, terminal);
        EngineLoop.Run(1.5f);
        Assert.Equal(370, scene.money.walletmoney.val);
        Assert.Null(UnityEngine.Object.FindObjectOfType<ToBoxItem>());
        var bought = Array.Find(UnityEngine.Object.FindObjectsOfType<Item>(), x => x.getId == 5);
        Assert.True(Vector3.Distance(bought.transform.position, shop.spawnPlace.position) < 0.5f);
        GameScene.AssertNoErrors();
    }

    // The pump's dialog orders 0-100 litres (±1, ±5 with Shift) and pays litres × cost; a busy pump
    // refuses (1702) until its order runs out or is 120 s old. The nozzle carried into an open fuel
    // tank fills it at 2 L/s while the pump shows litres and sum.
    [Fact]
    public void GasStationOrdersFuelAndTheNozzleFillsTheTank()
    {
        var scene = GameScene.Build();
        var dialog = Dialog(scene);
        var refueller = Pump(new Vector3(0.5f, 1.5f, 0.9f), new Vector3(0, 1.2f, 1.8f));
        var station = refueller.GetComponentInChildren<GasStation>(true);
        var tank = Tank(new Vector3(0, 1.34f, 1.17f));
        EngineLoop.Step();
        Order(scene, refueller, dialog, 0);
        Assert.Equal(Language.ReadSentence(1703, false), Error(scene));
        GameScene.Click(dialog.Find("filling/minus").gameObject);
        Assert.Equal("000", Digits(dialog, "litres"));
        EngineLoop.Run(2.5f);
        EngineLoop.Press(KeyCode.LeftShift);
        GameScene.Click(dialog.Find("filling/plus").gameObject);
        GameScene.Click(dialog.Find("filling/plus").gameObject);
        EngineLoop.Release(KeyCode.LeftShift);
        GameScene.Click(dialog.Find("filling/plus").gameObject);
        Assert.Equal("011", Digits(dialog, "litres"));
        Assert.Equal("022", Digits(dialog, "money"));
        GameScene.Click(dialog.Find("filling/minus").gameObject);
        GameScene.Click(dialog.Find("filling/buy").gameObject);
        EngineLoop.Run(1.5f);
        Assert.Equal(380, scene.money.walletmoney.val);
        Order(scene, refueller, dialog, 1);
        Assert.Equal(Language.ReadSentence(1702, false), Error(scene));
        GameScene.Tap(KeyCode.Escape);
        GameScene.Tap(KeyCode.Escape);
        EngineLoop.Run(121, 0.1f);
        Order(scene, refueller, dialog, 10);
        EngineLoop.Run(1.5f);
        Assert.Equal(360, scene.money.walletmoney.val);

        scene.LookAt(station.GetComponentInChildren<FuelPistol>());
        EngineLoop.Press(Controls.MouseHit);
        EngineLoop.Run(0.1f);
        EngineLoop.Release(Controls.MouseHit);
        EngineLoop.Run(2);
        Assert.InRange(tank.currentLitres, 13.9f, 14.3f);
        EngineLoop.Run(4);
        Assert.InRange(tank.currentLitres, 19.9f, 20.1f);
        Assert.Equal(0, refueller.orders[0].Item1);
        Assert.Equal("10", station.liters.text);
        Assert.Equal("20", station.sum.text);
        GameScene.AssertNoErrors();
    }

    // A canister held in hand pours into a Fillable of its own kind while the button is held, at
    // 0.25 L/s; a full target refuses (8810), and so does an empty canister (8809).
    [Fact]
    public void CanisterPoursIntoAMatchingFillable()
    {
        Canister(40);
        var scene = GameScene.Build();
        var label = Panel<PoilDescriptor>(scene);
        label.image = Add<Image>("icon", label.transform);
        label.text = Add<Text>("text", label.transform);
        var full = Target(new Vector3(-0.5f, 1.2f, 1), 4);
        var tank = Target(new Vector3(-0.1f, 1.9f, 1.2f), 60);
        var can = scene.Hold(40);
        Assert.Equal(scene.player.itemholder, can.transform.parent);
        Pour(scene, full, 0.5f);
        Assert.Equal(Language.ReadSentence(8810, false), Error(scene));
        Pour(scene, tank, 1);
        Assert.InRange(tank.currentLitres, 10.15f, 10.25f);
        EngineLoop.Run(2.5f);
        Pour(scene, tank, 3);
        Assert.InRange(tank.currentLitres, 10.49f, 10.5f);
        EngineLoop.Run(2.5f);
        Pour(scene, tank, 0.5f);
        Assert.Equal(Language.ReadSentence(8809, false), Error(scene));
        GameScene.AssertNoErrors();
    }

    // The owner's price screen lists what the shelf holds and sets a product's price (±1, ±5 with
    // Shift, at least 1, reset); the shelf is rescanned when the door closes; a customer's purchase
    // leaves its price in the machine until it is taken into the wallet (5102 when empty).
    [Fact]
    public void VendingMachinePricesSellsAndCollects()
    {
        GameScene.Item(1);
        GameScene.Item(2);
        var machine = Vending(new Vector3(0, 0, 1.2f));
        var scene = GameScene.Build();
        foreach (var (id, x) in new[] { (1, -0.1f), (1, 0.1f) })
            scene.loader.CreateItem(id).transform.position = new Vector3(x, 1, 1.3f);
        var door = machine.GetComponentInChildren<DynamicDoor>();
        Interact(scene, door);
        Assert.True(door.opened);
        scene.loader.CreateItem(2).transform.position = new Vector3(0, 1.1f, 1.3f);
        Assert.False(machine.CanGetItem(2));
        Interact(scene, door);
        Assert.False(door.opened);
        Assert.True(machine.CanGetItem(2));

        var menu = machine.GetComponentInChildren<VendingMachineMenu>();
        var page = machine.GetComponentInChildren<Canvas>(true).transform.GetChild(0);
        Interact(scene, menu);
        EngineLoop.Run(1.2f);
        var rows = page.GetChild(1).GetChild(0);
        Assert.Equal(3, rows.childCount);
        Assert.Equal("5$", rows.GetChild(1).GetChild(1).GetComponent<Text>().text);
        GameScene.Click(rows.GetChild(1).gameObject);
        var settings = page.GetChild(2);
        Assert.Equal(Language.ReadSentence(8853, false) + 2, settings.Find("amount").GetComponent<Text>().text);
        EngineLoop.Press(KeyCode.LeftShift);
        GameScene.Click(settings.Find("right").gameObject);
        Assert.Equal(10, machine.GetPrice(1));
        GameScene.Click(settings.Find("left").gameObject);
        GameScene.Click(settings.Find("left").gameObject);
        EngineLoop.Release(KeyCode.LeftShift);
        Assert.Equal(1, machine.GetPrice(1));
        GameScene.Click(settings.Find("right").gameObject);
        Assert.Equal(Language.ReadSentence(8854, false) + "2$", settings.Find("price").GetComponent<Text>().text);
        GameScene.Click(settings.Find("return").gameObject);
        Assert.Equal(5, machine.GetPrice(1));
        GameScene.Click(settings.Find("right").gameObject);
        GameScene.Tap(KeyCode.Escape);
        EngineLoop.Run(1);

        // A customer at the machine, as a walker takes its product with the door shut.
        var user = machine.GetComponent<VendingMachineClub>().GetMachineUser().mchUser;
        Assert.True(user.TakeItem(1, out _, out bool free) && !free);
        Assert.Equal(6, machine.money);
        var slot = machine.GetComponentInChildren<MoneyGetter>();
        Interact(scene, slot);
        Assert.Equal(406, scene.money.walletmoney.val);
        Assert.Equal(Language.ReadSentence(5103, false) + " 6$", Error(scene));
        EngineLoop.Run(2.5f);
        Interact(scene, slot);
        Assert.Equal(Language.ReadSentence(5102, false), Error(scene));
        GameScene.AssertNoErrors();
    }


    // Runs Money.Buy until it answers; null if it never does.
    static bool? Buy(GameScene scene, int price)
    {
        bool? paid = null;
        scene.money.Buy(() => price, x => paid = x);
        EngineLoop.RunUntil(() => paid != null, 3);
        return paid;
    }

    // Turns the player toward the object and presses Interact.
    internal static void Interact(GameScene scene, Component target)
    {
        scene.LookAt(target);
        EngineLoop.Step();
        GameScene.Tap(Controls.Interact);
        EngineLoop.Step();
    }

    // Opens the pump's dialog, picks pump 1, dials the litres (one click each) and buys.
    static void Order(GameScene scene, Refueller pump, Transform dialog, int litres)
    {
        Interact(scene, pump);
        EngineLoop.Run(0.3f);
        GameScene.Click(dialog.Find("main").GetChild(1).gameObject);
        for (int i = 0; i < litres; i++) GameScene.Click(dialog.Find("filling/plus").gameObject);
        GameScene.Click(dialog.Find("filling/buy").gameObject);
    }

    static string Digits(Transform dialog, string row)
    {
        var t = dialog.Find("filling/" + row).GetComponentsInChildren<Text>();
        return t[2].text + t[1].text + t[0].text;
    }

    // Looks at the target and holds the button for the given time, then lets the canister return.
    static void Pour(GameScene scene, Component target, float seconds)
    {
        scene.LookAt(target);
        EngineLoop.Press(Controls.MouseHit);
        EngineLoop.Run(seconds);
        EngineLoop.Release(Controls.MouseHit);
        EngineLoop.Run(0.5f);
    }

    static string Error(GameScene scene) => scene.errors.GetComponent<Text>().text;

    // The "MoneyStack" prefab: the pile, with its pick-up collider on a child.
    internal static void CashPrefab()
    {
        var stack = new GameObject("MoneyStack");
        stack.SetActive(false);
        stack.AddComponent<MoneyStack>();
        var getter = Add<MoneyGetter>("getter", stack.transform);
        getter.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.15f, 0.02f, 0.07f);
        EngineLoop.RegisterResource("MoneyStack", stack);
    }

    // An ATM as its scene holds it: its screen camera and canvas with the main, balance and
    // put/take pages (the amount form, the take-cash screen, the waiting screen), and the cash gate
    // below the screen.
    static ATM Atm(Vector3 position)
    {
        var atm = Add<ATM>("ATM");
        atm.transform.position = position;
        atm.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        atm.gate = new GameObject("gate");
        atm.gate.transform.SetParent(atm.transform, false);
        atm.gate.transform.localPosition = new Vector3(0, -0.4f, -0.1f);
        atm.camer = Add<Camera>("camera", atm.transform);
        atm.camer.gameObject.SetActive(false);
        atm.camMoveCurve = AnimationCurve.Linear(0, 0, 1, 1);
        atm.canvas = Add<Canvas>("canvas", atm.transform);
        atm.canvas.gameObject.AddComponent<GraphicRaycaster>();
        var c = atm.canvas.transform;
        Labels(Add<RectTransform>("main", c), "exit", "puton", "withdraw", "check");
        var balance = Add<RectTransform>("balance", c);
        Labels(balance, "back");
        Add<Text>("text", balance);
        var putTake = Add<RectTransform>("putTake", c);
        var form = Add<RectTransform>("form", putTake);
        Labels(form, "back", "submit");
        Add<Text>("text", form);
        Add<InputField>("summ", form);
        var take = Add<RectTransform>("take", putTake);
        Labels(take, "take");
        Add<RectTransform>("anim", take);
        Add<RectTransform>("wait", putTake);
        atm.canvas.gameObject.SetActive(false);
        return atm;
    }

    // A packing table (a 0.7 x 2.2 top) whose bought items land at a spawn place it checks first.
    static Shop Shop(Vector3 table, Vector3 spawn)
    {
        var shop = Add<Shop>("shop");
        shop.stole = Scenery.Box("table", new Vector3(0.7f, 0.05f, 2.2f), table).transform;
        shop.spawnPlace = new GameObject("spawn").transform;
        shop.spawnPlace.position = spawn;
        shop.checkPlace = true;
        shop.spawnChecker = Scenery.Box("checker", Vector3.one * 0.5f, spawn);
        return shop;
    }

    // A shelf item of the shop: its look (a 0.2 box), collider, id and price.
    static Shopitem Shelf(Shop shop, int id, Vector3 position)
    {
        var box = Scenery.Box("shelf" + id, Vector3.one * 0.2f, position);
        box.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        var item = box.gameObject.AddComponent<Shopitem>();
        item.shp = shop;
        item.id = id;
        item.price = 30;
        return item;
    }

    // The gas station dialog among the DataShower's panels: the pump list (a title, then one button
    // per pump) and the filling page (plus, minus, buy, the pump number button, three digits each
    // for litres and money). DataShower gathers its panels as it starts, so it starts again here
    // as if the panel had been in the scene.
    static Transform Dialog(GameScene scene)
    {
        var d = Panel<GasStationDialog>(scene);
        var main = Add<RectTransform>("main", d.transform);
        Add<Text>("title", main);
        Labels(main, "pump1");
        var filling = Add<RectTransform>("filling", d.transform);
        Labels(filling, "plus", "minus", "buy", "back");
        Set(d, "bakNumber", Add<Image>("number", filling.Find("back")));
        d.numbers = new[] { Resources.Load<Sprite>("Numbers/1") };
        foreach (var row in new[] { "litres", "money" })
        {
            var r = Add<RectTransform>(row, filling);
            Set(d, row == "litres" ? "fnumbers" : "fmoney", new[] { Add<Text>("0", r), Add<Text>("1", r), Add<Text>("2", r) });
        }
        return d.transform;
    }

    // A panel of the DataShower, hidden until shown. DataShower gathers its panels as it starts, so
    // it starts again here as if the panel had been in the scene.
    static T Panel<T>(GameScene scene) where T : DataShowerDescr
    {
        var panel = Add<RectTransform>(typeof(T).Name, scene.shower.transform);
        panel.gameObject.SetActive(false);
        var t = panel.gameObject.AddComponent<T>();
        EngineLoop.Call(scene.shower, "Start");
        return t;
    }

    // A fuel canister prefab of 0.5 L: the item with its cap, neck and pouring stream.
    static void Canister(int id)
    {
        var item = GameScene.Item(id);
        var cap = Scenery.Box("cap", Vector3.one * 0.05f, Vector3.up * 0.12f);
        cap.transform.SetParent(item.transform, false);
        Add<Transform>("neck", item.transform).localPosition = Vector3.up * 0.12f;
        Add<ParticleSystem>("stream", item.transform);
        item.gameObject.AddComponent<AudioSource>();
        var can = item.gameObject.AddComponent<Canister>();
        can.filltype = FillType.Fuel;
        can.maxLitres = 0.5f;
    }

    // A fuel filler of the given capacity (10 L in it) that a canister can pour into.
    static Fillable Target(Vector3 position, float capacity)
    {
        var target = Scenery.Box("filler", Vector3.one * 0.2f, position).gameObject.AddComponent<Fillable>();
        target.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        target.filltyp = FillType.Fuel;
        target.maxCapacity = capacity;
        target.cap_obj = Add<MeshRenderer>("cap", target.transform);
        return target;
    }

    // A pump: the Refueller's terminal, and its GasStation (built inactive, then woken as the scene
    // would) with the hose pivot, the nozzle and its holder (on layer 2, where the nozzle docks).
    static Refueller Pump(Vector3 terminal, Vector3 holder)
    {
        var pump = Add<Refueller>("refueller");
        pump.transform.position = terminal;
        pump.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        var stand = new GameObject("stand");
        stand.SetActive(false);
        stand.transform.SetParent(pump.transform, false);
        var st = Add<GasStation>("station", stand.transform);
        var hose = Add<Rigidbody>("hose", st.transform);
        hose.transform.position = new Vector3(-1, 0.5f, 2.5f);
        var home = Add<BoxCollider>("home", hose.transform);
        home.transform.position = holder;
        home.size = Vector3.one * 0.1f;
        home.gameObject.layer = 2;
        var nozzle = Add<FuelPistol>("nozzle", st.transform);
        nozzle.transform.position = holder;
        nozzle.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
        nozzle.gameObject.AddComponent<AudioSource>();
        nozzle.gameObject.AddComponent<ConfigurableJoint>();
        Set(nozzle, "homeCheck", home);
        Set(nozzle, "checkPivot", Add<Transform>("check", nozzle.transform));
        Set(nozzle, "endPivot", Add<Transform>("end", nozzle.transform));
        Set(st, "pistol", nozzle);
        Set(st, "stationPivot", hose);
        Set(st, "pistolPivot", nozzle.GetComponent<Rigidbody>());
        st.wireBindObject = Add<MeshFilter>("wire", st.transform).transform;
        Set(st, "stationNumber", Add<MeshFilter>("number", st.transform));
        Set(st, "numberSprite", Resources.Load<Sprite>("Numbers/1"));
        st.cost = Add<TMPro.TextMeshPro>("cost", st.transform);
        st.liters = Add<TMPro.TextMeshPro>("liters", st.transform);
        st.sum = Add<TMPro.TextMeshPro>("sum", st.transform);
        Set(pump, "stations", new[] { st });
        stand.SetActive(true);
        return pump;
    }

    // A car's open fuel tank (60 L, 10 in it) with its filler collider on layer 2 and its cap.
    static Fillable Tank(Vector3 position)
    {
        var tank = Add<Fillable>("tank");
        tank.transform.position = position;
        tank.gameObject.layer = 2;
        tank.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
        tank.gameObject.AddComponent<Rigidbody>();
        tank.filltyp = FillType.Fuel;
        tank.maxCapacity = 60;
        tank.cap_obj = Add<MeshRenderer>("cap", tank.transform);
        return tank;
    }

    // A club vending machine (an item, woken with the scene, so its save data is new): its door on a
    // hinge, the shelf space it scans, the price screen (camera, canvas with the product
    // list and the product page) and the cash slot.
    internal static VendingMachine Vending(Vector3 position)
    {
        var root = new GameObject("vending");
        root.SetActive(false);
        root.transform.position = position;
        root.AddComponent<Club.Saves.Save>();
        root.AddComponent<Rigidbody>();
        root.AddComponent<AudioSource>();
        var machine = root.AddComponent<VendingMachine>();
        var club = root.AddComponent<VendingMachineClub>();
        root.AddComponent<Item>();
        Set(club, "standPos_t", Add<Transform>("stand", root.transform));
        var door = Scenery.Box("door", Vector3.one * 0.2f, position + new Vector3(0, 1, -0.1f));
        door.transform.SetParent(root.transform, true);
        door.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        door.gameObject.AddComponent<HingeJoint>();
        var dd = door.gameObject.AddComponent<DynamicDoor>();
        Set(dd, "rb", door.gameObject.AddComponent<Rigidbody>());
        dd.onOpen = new UnityEngine.Events.UnityEvent();
        dd.onClose = new UnityEngine.Events.UnityEvent();
        var shelf = Scenery.Box("shelf", Vector3.one * 0.5f, position + new Vector3(0, 1, 0.1f));
        shelf.transform.SetParent(root.transform, true);
        Set(machine, "checkBounds", shelf.GetComponent<MeshFilter>());
        var screen = Scenery.Box("screen", Vector3.one * 0.2f, position + new Vector3(0.4f, 1.5f, -0.1f));
        screen.transform.SetParent(root.transform, true);
        screen.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        var menu = screen.gameObject.AddComponent<VendingMachineMenu>();
        var cam = Add<Camera>("camera", screen.transform);
        cam.gameObject.SetActive(false);
        Set(menu, "cam", cam);
        var canvas = Add<Canvas>("canvas", screen.transform);
        canvas.gameObject.AddComponent<GraphicRaycaster>();
        canvas.gameObject.SetActive(false);
        Set(menu, "canvas", canvas);
        var pages = Add<RectTransform>("pages", canvas.transform);
        Add<RectTransform>("title", pages);
        var list = Add<RectTransform>("products", pages);
        var rows = Add<RectTransform>("rows", list);
        Labels(list, "resetAll");
        var row = Add<Text>("row", rows).gameObject;
        row.AddComponent<label>();
        Add<Text>("name", row.transform);
        Add<Text>("price", row.transform);
        row.SetActive(false);
        Set(menu, "prdPref", row);
        var product = Add<RectTransform>("product", pages);
        Add<Text>("amount", product);
        Add<Text>("price", product);
        Labels(product, "right", "left", "return", "back");
        var slot = Add<MoneyGetter>("slot", root.transform);
        slot.transform.position = position + new Vector3(-0.4f, 1.3f, -0.1f);
        slot.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
        root.SetActive(true);
        return machine;
    }

    static void Labels(Transform parent, params string[] names)
    {
        foreach (var n in names) Add<Text>(n, parent).gameObject.AddComponent<label>();
    }
}
