using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

// Money jobs: paying through the quick menu's wallet or card, the ATM, picking up cash, the shop,
// the vending machine and the gas station.
public class MoneyJobTests : TestBase
{
    // Money.Buy pays from the slot the quick menu has open; with none open it prefers the wallet.
    // Each refusal names its reason on the ErrorHandler.
    [Fact]
    public void BuyPaysFromTheOpenSlotOrShowsWhyItCannot()
    {
        var scene = GameScene.Build();
        Key(KeyCode.Alpha3);
        Assert.False(Buy(scene, 100));
        Assert.Equal(Language.ReadSentence(8804, false), Error(scene));
        Key(KeyCode.Alpha2);
        EngineLoop.Run(2.5f);
        Assert.False(Buy(scene, 401));
        Assert.Equal(Language.ReadSentence(8805, false), Error(scene));
        Key(KeyCode.Alpha2);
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
    // wallet on Interact. Bad amounts: 296 (2 or less), 1700 (more than there is).
    [Fact]
    public void AtmDepositsWithdrawsAndTheCashIsPickedUp()
    {
        var scene = Build();
        CashPrefab();
        var atm = Atm(new Vector3(0, 1.6f, 1.0f));
        scene.player.transform.position = new Vector3(0, 0, -0.3f);
        EngineLoop.Step();
        scene.LookAt(atm);
        Key(Controls.Interact);
        Assert.False(atm.canvas.gameObject.activeSelf);
        scene.player.transform.position = Vector3.zero;
        scene.LookAt(atm);
        Key(Controls.Interact);
        EngineLoop.Run(1);
        Assert.True(atm.canvas.gameObject.activeSelf);
        var form = atm.canvas.transform.Find("putTake").GetChild(0);
        var input = form.Find("summ").GetComponent<InputField>();
        var note = form.Find("text").GetComponent<Text>();
        Click(atm.canvas.transform.Find("main/puton").gameObject);
        input.text = "2";
        Click(form.Find("submit").gameObject);
        Assert.Contains(Language.ReadSentence(296, false), note.text);
        input.text = "-401";
        Assert.Equal("401", input.text);
        Click(form.Find("submit").gameObject);
        Assert.Contains(Language.ReadSentence(1700, false), note.text);
        input.text = "100";
        Click(form.Find("submit").gameObject);
        EngineLoop.Run(1.8f);
        Assert.Equal(0, scene.money.cardmoney.val);
        EngineLoop.Run(0.4f);
        Assert.Equal(300, scene.money.walletmoney.val);
        Assert.Equal(100, scene.money.cardmoney.val);
        Click(atm.canvas.transform.Find("main/check").gameObject);
        Assert.Equal(Language.ReadSentence(294, false) + "100$", atm.canvas.transform.Find("balance/text").GetComponent<Text>().text);

        Click(atm.canvas.transform.Find("balance/back").gameObject);
        Click(atm.canvas.transform.Find("main/withdraw").gameObject);
        input.text = "60";
        Click(form.Find("submit").gameObject);
        EngineLoop.Run(2.8f);
        Assert.Null(UnityEngine.Object.FindObjectOfType<MoneyStack>());
        EngineLoop.Run(0.4f);
        var cash = UnityEngine.Object.FindObjectOfType<MoneyStack>();
        Assert.Equal(60, cash.moneyCount);
        Assert.Equal(40, scene.money.cardmoney.val);
        Click(atm.canvas.transform.Find("putTake").GetChild(1).Find("take").gameObject);
        EngineLoop.Run(1);
        Assert.False(atm.canvas.gameObject.activeSelf);

        scene.LookAt(cash.GetComponentInChildren<MoneyGetter>());
        EngineLoop.Run(2.5f);
        Key(Controls.Interact);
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
        var scene = Build();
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

    // A click at the middle of the element, as the EventSystem sends it.
    static void Click(GameObject target)
    {
        var rect = (RectTransform)target.transform;
        var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left, position = rect.TransformPoint(rect.rect.center) };
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerDownHandler);
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerUpHandler);
        ExecuteEvents.Execute(target, data, ExecuteEvents.pointerClickHandler);
    }

    // The game scene, with the screen cursor its CursorFade lists among customCursors, and its
    // ObjectLOD (which the shop's goods register with).
    static GameScene Build()
    {
        var scene = GameScene.Build();
        Add<ObjectLOD>();
        var cursors = (System.Collections.Generic.Dictionary<CursorType, Sprite>)Get(UnityEngine.Object.FindObjectOfType<CursorFade>(), "cp");
        cursors.Add(CursorType.Computer, Resources.Load<Sprite>("Icons/computer"));
        return scene;
    }

    static void Key(KeyCode key)
    {
        EngineLoop.Press(key);
        EngineLoop.Step();
        EngineLoop.Release(key);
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
    static void Interact(GameScene scene, Component target)
    {
        scene.LookAt(target);
        EngineLoop.Step();
        Key(Controls.Interact);
        EngineLoop.Step();
    }

    static string Error(GameScene scene) => scene.errors.GetComponent<Text>().text;

    // The "MoneyStack" prefab: the pile, with its pick-up collider on a child.
    static void CashPrefab()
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

    static void Labels(Transform parent, params string[] names)
    {
        foreach (var n in names) Add<Text>(n, parent).gameObject.AddComponent<label>();
    }

    static object Get(object target, string field) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
}
