using System.Linq;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;
using Xunit;

// The club's jobs (desks, decoration, the club saved) and the street's (pedestrians walking the
// linked points, their footprints on a club floor).
public class ClubJobTests : TestBase
{
    // A floor box places its tile on an empty floor cell in reach, one use each; the sixth use ends the
    // box. A tiled cell refuses (171), a box of another kind does nothing.
    [Fact]
    public void TileBoxTilesEmptyFloorCellsInReachUntilItsUsesRunOut()
    {
        TileBox(300, 0);
        TileBox(301, 1);
        var (scene, club) = Build();
        var floor = club.walls[0];
        Hold(scene, scene.loader.CreateItem(301));
        Hold(scene, scene.loader.CreateItem(300));
        Use(scene, floor, 0, 0);
        Use(scene, floor, 0, 0);
        Assert.Equal(Language.ReadSentence(171), scene.errors.GetComponent<Text>().text);
        Use(scene, floor, 0, 3);
        Assert.Equal(1f / 16, floor.fullness);
        Assert.Equal(5, scene.player.GetCurrentItem().GetComponent<TileBox>().currentUse);
        for (int i = 1; i < 6; i++) Use(scene, floor, i % 4, i / 4);
        Assert.Equal(6f / 16, floor.fullness);
        Assert.Equal(301, scene.player.GetCurrentItem().getId);
        Use(scene, floor, 2, 1);
        Assert.Equal(6f / 16, floor.fullness);
        GameScene.AssertNoErrors();
    }

    // A computer table put down in the club takes each part put into its slot; its checklist is drawn
    // until the desk is complete and again when a part is taken off. A part outside its slot or a second
    // part of a kind stays out. The recommended price follows the parts' rating (none: 7, all 1: 7 + 12).
    [Fact]
    public void DeskPartsSnapIntoTheirSlotsUntilTheDeskIsComplete()
    {
        Desk(310);
        var (scene, club) = Build();
        var table = scene.loader.CreateItem(310).GetComponent<ComputerTable>();
        Put(scene, table.GetComponent<Item>(), new Vector3(0, 0, 1.6f));
        Assert.Equal(new[] { table }, club.tables);
        Assert.True(Checklist(table));
        Assert.Equal((7, 7), (table.price, table.recommendedPrice));
        var parts = DeskParts(scene, 310);
        Assert.Equal(new ComputerItem[] { table.monitor, table.pc, table.keyboard, table.mouse, table.headphone, table.seat },
            new[] { 0, 1, 3, 4, 5, 6 }.Select(i => parts[i]));
        Assert.False(Checklist(table));
        Assert.Equal(19, table.recommendedPrice);
        Hold(scene, parts[0].GetComponent<Item>());
        EngineLoop.Step();
        Assert.Null(table.monitor);
        Assert.True(Checklist(table));
        Assert.Equal(7, table.recommendedPrice);
        GameScene.AssertNoErrors();
    }

    // The remover takes the tile off the cell aimed at when its animation reaches its wait time and
    // wears 1 %; an empty cell costs nothing; a worn-out remover only warns (8796).
    [Fact]
    public void TileRemoverTakesTilesOffAndWearsUntilBroken()
    {
        var item = GameScene.Item(302);
        var remover = item.gameObject.AddComponent<TileRemover>();
        remover.clip = new AnimationClip { length = 1f };
        remover.waittime = 0.5f;
        item.gameObject.AddComponent<TechnicItem>().mats = new Material[0];
        var (scene, club) = Build();
        scene.loader.wallRemoveSounds = new AudioClip[3];
        var floor = club.walls[0];
        Tiles(floor, 1, 1);
        var tech = scene.loader.CreateItem(302).GetComponent<TechnicItem>();
        Hold(scene, tech.GetComponent<Item>());
        Use(scene, floor, 0, 0);
        Assert.Equal(2f / 16, floor.fullness);
        EngineLoop.Run(1f);
        Assert.Equal((1f / 16, 0.99f), (floor.fullness, tech.weartear));
        Use(scene, floor, 0, 0);
        EngineLoop.Run(1f);
        Assert.Equal(0.99f, tech.weartear);
        tech.SetWearTearExtern(0);
        Use(scene, floor, 1, 0);
        EngineLoop.Run(1f);
        Assert.Equal(1f / 16, floor.fullness);
        Assert.Equal(Language.ReadSentence(8796), scene.errors.GetComponent<Text>().text);
        GameScene.AssertNoErrors();
    }

    // The club's walls (tile ids per cell) and floor dirt go into the save and come back on loading it.
    [Fact]
    public void ClubWallsAndFloorDirtAreSavedAndLoaded()
    {
        using var folder = new GameScene.Folder();
        var (scene, club) = Load(null);
        Tiles(club.walls[0], 1, 0);
        Floor(club).Stain(club.transform.position, 0.5f, 0.5f);
        var clearness = Floor(club).clearness;
        scene.saves.Save();

        (scene, club) = Load(Saved(folder));
        EngineLoop.Run(0.2f);
        Assert.Equal(new[] { 1, 0, -1, -1 }, Enumerable.Range(0, 4).Select(c => club.walls[0].GetCell(Tri(club.walls[0], c, 0)).wallid));
        Assert.True(clearness < 1f);
        Assert.Equal(clearness, Floor(club).clearness);
        GameScene.AssertNoErrors();
    }

    // Cash lying about goes into the save, placed from the club, and comes back on loading it; once it
    // is picked up, the next save holds no cash, even where an earlier save of the session held it.
    [Fact]
    public void CashLyingAboutIsSavedUntilItIsPickedUp()
    {
        using var folder = new GameScene.Folder();
        var (scene, _) = Load(null);
        scene.player.transform.position = new Vector3(0, 1, 0);
        MoneyStack.CreateMoney(new Vector3(0, 1, 1), Quaternion.identity, 30);
        scene.saves.Save();

        (scene, _) = Load(Saved(folder));
        EngineLoop.Run(0.2f);
        var cash = Object.FindObjectOfType<MoneyStack>();
        Assert.Equal((30, new Vector3(0, 1, 1)), (cash.moneyCount, cash.transform.position));
        scene.saves.Save();
        scene.LookAt(cash.GetComponentInChildren<MoneyGetter>());
        GameScene.Tap(Controls.Interact);
        Assert.Equal(430, scene.money.walletmoney.val);
        EngineLoop.Step();
        scene.saves.Save();

        (scene, _) = Load(Saved(folder));
        EngineLoop.Run(0.2f);
        Assert.Null(Object.FindObjectOfType<MoneyStack>());
        Assert.Equal(430, scene.money.walletmoney.val);
        GameScene.AssertNoErrors();
    }

    // The pedestrian manager sends a pooled walker out at a linked point only where the player is more
    // than 22 m away and can't see it; the walker then walks the links from point to point.
    [Fact]
    public void PedestrianWalksThePathsOfTheLinkedPoints()
    {
        var (scene, _) = Build();
        var points = new[] { new Vector3(0, 0, -30), new Vector3(10, 0, -30), new Vector3(10, 0, -40) };
        scene.player.transform.position = new Vector3(0, 1, -25);
        var walker = Street(points);
        EngineLoop.Run(0.5f);
        Assert.False(walker.gameObject.activeSelf);
        scene.player.transform.position = new Vector3(0, 1, 0);
        var seen = new System.Collections.Generic.HashSet<int>();
        Assert.True(EngineLoop.RunUntil(() =>
        {
            seen.UnionWith(Enumerable.Range(0, 3).Where(i => (walker.transform.position - points[i]).magnitude < 0.6f));
            return seen.Count == 3;
        }, 40));
        GameScene.AssertNoErrors();
    }

    // A walker's steps (the walk animation's FeetDown events) leave footprints that lower the club
    // floor's clearness, which the customers rate; a step on the street leaves the floor as it was.
    [Fact]
    public void FootprintsLowerTheClubFloorsClearness()
    {
        var (scene, club) = Build();
        scene.player.transform.SetPositionAndRotation(new Vector3(0, 1, -40), Quaternion.Euler(0, 180, 0));
        var walker = Street(new Vector3(-1, 0, 0.5f), new Vector3(1, 0, 3.5f));
        for (int i = 0; i < 20; i++)
        {
            EngineLoop.Run(0.25f);
            EngineLoop.Call(walker, "FeetDown", i % 2);
        }
        Assert.True(walker.gameObject.activeSelf && club.GetComponent<Collider>().bounds.Contains(walker.transform.position + Vector3.up));
        var clearness = Floor(club).clearness;
        Assert.InRange(clearness, 0.5f, 0.999f);
        walker.transform.position = new Vector3(0, 0, -3);
        EngineLoop.Call(walker, "FeetDown", 0);
        Assert.Equal(clearness, Floor(club).clearness);
        GameScene.AssertNoErrors();
    }

    // A walker whose path ends at the club's door point comes in (the club has no reviews yet), takes
    // foods at the vending machine (paying it), takes the free desk, plays its games (one here) and eats
    // its foods, leaves the hour's tariff in cash at the desk and reviews the club: floor clearness,
    // viruses and interior weigh 0.8 each, games 1.6, FPS 1, a tariff under 60 % of the recommended 0.6.
    [Fact]
    public void CustomerBuysFoodPlaysAtTheDeskPaysAndReviews()
    {
        Random.InitState(1);
        var (_, club, table, machine) = Customers();
        Tiles(club.walls[0], 1, 1, 1, 1);
        Floor(club).Stain(club.transform.position, 2, 0);
        float clearness = Floor(club).clearness;
        var walker = Street(new Vector3(0, 0, -30), new Vector3(0, 0, -3));
        var door = Object.FindObjectsOfType<LinkedPoint>().Single(x => x.transform.position.z == -3);
        (door.eventType, door.arg) = (LinkedPoint.EventType.Club, club.gameObject);
        Assert.True(EngineLoop.RunUntil(() => Take(walker) && table.earnedMoney > 0, 60));
        Assert.Equal(machine.GetPrice(1) + machine.GetPrice(8), machine.money);
        Assert.True(EngineLoop.RunUntil(() => club.reviewsTexts.Count > 0, 200, 0.5f));
        EngineLoop.Run(1);
        Assert.Equal(table.price, Object.FindObjectOfType<MoneyStack>().moneyCount);
        Assert.Equal(2, Object.FindObjectsOfType<Eatable>().Length);
        Assert.False(table.used);
        Assert.Equal((clearness * 0.8f + 0.8f + 0.25f * 0.8f + 1.6f + 1 + 0.6f) / 5, club.reviewsTexts.Single().rating, 4);
        Assert.Equal((1, club.reviewsTexts[0].rating), (club.positiveRating, club.overallRating));
        GameScene.AssertNoErrors();
    }

    // While the only desk is taken, an arriving customer waits on a free seat, looking each second for
    // a free desk; once the desk is freed, it gets up, takes it and plays there.
    [Fact]
    public void CustomerWaitsOnASeatUntilTheDeskIsFree()
    {
        Random.InitState(1);
        var prefab = Part<Sitter>(320, Vector3.one * 0.5f);
        Set(prefab, "sitpoints", new[] { Child("sit", prefab.transform, new Vector3(0, 0, -0.4f)) });
        var (scene, club, table, _) = Customers();
        var seat = scene.loader.CreateItem(320).GetComponent<Sitter>();
        seat.transform.position = new Vector3(1.4f, 0, 3.2f);
        EngineLoop.Step();
        seat.Place();
        var user = default(ComputerTable.TableUser);
        user = table.GetTableUser(() => user.Release());
        var walker = Street(new Vector3(0, 0, -30), new Vector3(0, 0, -3));
        var door = Object.FindObjectsOfType<LinkedPoint>().Single(x => x.transform.position.z == -3);
        (door.eventType, door.arg) = (LinkedPoint.EventType.Club, club.gameObject);
        var sit = seat.transform.Find("sit").position;
        Assert.True(EngineLoop.RunUntil(() => Take(walker) && (walker.transform.position - sit).magnitude < 0.3f, 60));
        EngineLoop.Run(5);
        Assert.True((walker.transform.position - sit).magnitude < 0.3f && !seat.totallyFree);
        user.Release();
        Assert.True(EngineLoop.RunUntil(() => Take(walker) && table.earnedMoney > 0, 60));
        Assert.True(seat.totallyFree);
        GameScene.AssertNoErrors();
    }

    // Walkers always come while the club has six reviews or fewer, then with the chance rating^1.5. The
    // rating is the average weighted by each review's coefficient over every review (a banished or tired
    // customer's counts half); the list keeps the 12 newest, newest first; 0.6 and over is positive.
    [Fact]
    public void ClubKeepsTheTwelveNewestReviewsAndPastSixVisitorsComeByRating()
    {
        Random.InitState(2);
        var (_, club) = Build();
        var user = club.GetClubUser(() => { });
        for (int i = 0; i < 7; i++)
        {
            Assert.True(MyClub.ClubUser.GoClubChance(club));
            user.LeaveReview(new MyClub.Review { rating = 0, ratingCoeff = 0.5f, words = new[] { 4000 + i } });
        }
        Assert.False(MyClub.ClubUser.GoClubChance(club));
        for (int i = 7; i < 14; i++) user.LeaveReview(new MyClub.Review { rating = 0.6f, ratingCoeff = 1, words = new[] { 4000 + i } });
        Assert.Equal(Enumerable.Range(4002, 12).Reverse(), club.reviewsTexts.Select(r => r.words[0]));
        Assert.Equal((7, 7), (club.positiveRating, club.negativeRating));
        Assert.Equal(0.6f * 7 / 10.5f, club.overallRating, 5);
        Assert.InRange(Enumerable.Range(0, 1000).Count(_ => MyClub.ClubUser.GoClubChance(club)), 210, 300);
        GameScene.AssertNoErrors();
    }

    // The club page on the phone: closing the club asks first (no keeps it open), opening doesn't; a
    // desk's row shows its customer and earnings (at the tariff the customer sat down at), keeps the
    // tariff within 80-120 % of the recommended price (a stored price outside is brought to the edge),
    // kicks the customer and switches the PC; the reviews come three to a page.
    [Fact]
    public void ClubPageOpensAndClosesTheClubSetsTariffsKicksSwitchesAndPagesReviews()
    {
        PhoneScene.Prefabs();
        PhoneScene p = null;
        var (_, club, table) = WorkingDesk(s => p = PhoneScene.Build(s));
        var page = Page(p);
        p.phone.ShowUp(page.gameObject);
        EngineLoop.Run(0.5f);
        var clubRow = page.transform.Find("computers/list").GetChild(1);
        Assert.Equal(club.clubName, clubRow.GetChild(0).GetComponent<Text>().text);
        var ask = page.transform.Find("ask");
        foreach (var answer in new[] { "no", "yes" })
        {
            GameScene.Click(clubRow.GetChild(2).gameObject);
            EngineLoop.Run(0.5f);
            Assert.Equal(Language.ReadSentence(4102, true), ask.Find("panel/text").GetComponent<Text>().text);
            GameScene.Click(ask.Find("panel/" + answer).gameObject);
            EngineLoop.Run(0.5f);
            Assert.Equal(answer == "no", club.open);
        }
        GameScene.Click(clubRow.GetChild(2).gameObject);
        Assert.True(club.open && !ask.gameObject.activeSelf);

        table.price = 3;
        var user = default(ComputerTable.TableUser);
        user = table.GetTableUser(() => user.Release());
        user.StartCountMoney();
        GameScene.Click(clubRow.gameObject);
        EngineLoop.Run(8.75f);
        var row = Row(page, "computers");
        Assert.Equal(Mathf.RoundToInt(table.recommendedPrice * 0.8f), table.price);
        Assert.Equal(Language.ReadSentence(1706) + Language.ReadSentence(1708), row.Find("status").GetComponent<Text>().text);
        Assert.Equal(Language.ReadSentence(1709) + 0.3f + Money.currency, row.Find("collmoney").GetComponent<Text>().text);
        var bar = row.Find("tarif").GetComponent<FloatingBar>();
        bar.SetProgress(1.5f);
        Assert.Equal(Mathf.RoundToInt(table.recommendedPrice * 1.2f), table.price);
        Assert.Equal(Language.ReadSentence(1705) + "\n" + table.price + Money.currency + "/h.", row.Find("tarif/text").GetComponent<Text>().text);
        bar.SetProgress(0.5f);
        Assert.Equal(table.recommendedPrice, table.price);
        GameScene.Click(row.Find("kick").gameObject);
        EngineLoop.Step();
        Assert.False(table.used);
        row = Row(page, "computers");
        Assert.Equal(Language.ReadSentence(1706) + Language.ReadSentence(1707), row.Find("status").GetComponent<Text>().text);
        foreach (var on in new[] { false, true })
        {
            GameScene.Click(row.Find("disable").gameObject);
            Assert.Equal((on, Language.ReadSentence(on ? 8858 : 8859)), (table.pc.runned, row.Find("disable/text").GetComponent<Text>().text));
        }

        var reviewer = club.GetClubUser(() => { });
        for (int i = 0; i < 7; i++) reviewer.LeaveReview(new MyClub.Review { rating = i / 6f, ratingCoeff = 1, words = new[] { 4000 + i }, senderName = 640 + i });
        GameScene.Click(page.transform.Find("tabs").GetChild(1).gameObject);
        var reviewsClub = page.transform.Find("reviews/list").GetChild(1);
        Assert.Equal(club.overallRating, reviewsClub.Find("bar/fill").GetComponent<Image>().fillAmount);
        GameScene.Click(reviewsClub.gameObject);
        var pager = page.transform.Find("reviews/detail/page");
        foreach (var (first, count, number) in new[] { (4006, 3, 1), (4003, 3, 2), (4000, 1, 3), (4000, 1, 3) })
        {
            EngineLoop.Step();
            var rows = page.transform.Find("reviews/detail/rows");
            Assert.Equal(count, rows.childCount - 1);
            Assert.Equal(Language.ReadSentence(first) + " ", rows.GetChild(1).Find("words").GetComponent<Text>().text);
            Assert.Equal(Language.ReadSentence(8860) + number + "/3", pager.GetComponent<Text>().text);
            GameScene.Click(pager.GetChild(0).gameObject);
        }
        Assert.Equal(new[] { "3", "4" }, new[] { "pos", "neg" }.Select(n => page.transform.Find("reviews/detail/" + n).GetComponent<Text>().text));

        // After another club's desks were shown, that club's changes no longer rebuild this club's rows.
        var other = Add<MyClub>();
        EngineLoop.Step();
        GameScene.Click(page.transform.Find("tabs").GetChild(0).gameObject);
        EngineLoop.Step();
        var list = page.transform.Find("computers/list");
        GameScene.Click(list.GetChild(2).gameObject);
        GameScene.Click(page.transform.Find("computers/detail/back").gameObject);
        GameScene.Click(list.GetChild(1).gameObject);
        EngineLoop.Step();
        row = Row(page, "computers");
        new MyClub.EventsForTable(other).ExecuteClubItemChangedEvent();
        EngineLoop.Step();
        Assert.True(row != null);
        GameScene.AssertNoErrors();
    }

    static Transform Row(ClubPage page, string tab) => page.transform.Find(tab + "/detail/rows").Cast<Transform>().Last();

    // Sends the walker's vending take animation event when the animation starts (its trigger consumed
    // as the animator's state machine would); true, to run within a frame condition.
    static bool Take(StreetWalker walker)
    {
        var parameters = walker.GetComponent<Animator>().parameters;
        if (parameters.Remove(Animator.StringToHash("takeVending")) | parameters.Remove(Animator.StringToHash("takeItem")))
            EngineLoop.Call(walker, "TakeVendingItem");
        return true;
    }

    // The working desk with what customers use: the vending machine (MoneyJobTests') in the club's
    // front left corner stocked with foods 1, 2, 8 and 9, placed; the antivirus the PC session reads
    // beside the store (the scene's, no store games); the cash prefab; the player out of the way.
    static (GameScene, MyClub, ComputerTable, VendingMachine) Customers()
    {
        foreach (int id in Foods)
        {
            var food = GameScene.Item(id);
            food.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("food"));
            food.gameObject.AddComponent<Eatable>();
        }
        MoneyJobTests.CashPrefab();
        var machine = MoneyJobTests.Vending(new Vector3(-1.4f, 0, 0.6f));
        var box = machine.gameObject.AddComponent<BoxCollider>();
        (box.center, box.size) = (new Vector3(0, 0.9f, 0), new Vector3(0.8f, 1.8f, 0.6f));
        var (scene, club, table) = WorkingDesk();
        for (int i = 0; i < Foods.Length; i++)
            scene.loader.CreateItem(Foods[i]).transform.position = machine.transform.position + new Vector3(i % 2 * 0.2f - 0.1f, 0.9f + i / 2 * 0.2f, 0.1f);
        new GameObject("Antivirus").AddComponent<Antivirus>();
        EngineLoop.Step();
        machine.GetComponent<VendingMachineClub>().Place();
        scene.player.transform.position = new Vector3(0, 1, 0);
        return (scene, club, table, machine);
    }

    static readonly int[] Foods = { 1, 2, 8, 9 };

    // ---- scene pieces ----

    // The game scene with a club, made first as the scene holds it before the save is read.
    static (GameScene, MyClub) Build()
    {
        var club = Club();
        return (Furnish(GameScene.Build()), club);
    }

    // A fresh engine loading the game "club" from its game data (null for a new game).
    static (GameScene, MyClub) Load(string data)
    {
        EngineLoop.Reset();
        MyClub.ClearAll();
        MoneyJobTests.CashPrefab();
        SceneData.SetTransferData(150, new Club.Saves.SceneSaveData { name = "club", data = data });
        return Build();
    }

    // The game data of the save "club", after the descriptor's length and the descriptor.
    static string Saved(GameScene.Folder folder)
    {
        var bytes = System.IO.File.ReadAllBytes(System.IO.Path.Combine(folder.root, "Saves", "club.sav"));
        var skip = 4 + System.BitConverter.ToInt32(bytes, 0);
        return System.Text.Encoding.UTF8.GetString(bytes, skip, bytes.Length - skip);
    }

    // What the club's jobs read in the built scene: the eye height, the wall sprites, the tables'
    // checklist among the DataShower's panels and its materials.
    internal static GameScene Furnish(GameScene scene)
    {
        scene.player.campivot.localPosition = new Vector3(0, 0.6f, 0);
        scene.loader.clubWalls = new[] { Resources.Load<Sprite>("wall0"), Resources.Load<Sprite>("wall1") };
        new GameObject("table", typeof(RectTransform), typeof(TableDescriptor)).transform.SetParent(scene.shower.transform, false);
        EngineLoop.Call(scene.shower, "Start");
        scene.loader.compTableDescrMats = new[] { new Material(Shader.Find("descr")), new Material(Shader.Find("descr")) };
        return scene;
    }

    // A club room 4 m square around (0, 0, 2): its bounds, door, washable floor and a tiled floor of
    // 1 m cells (CustomizedWall kind 0).
    internal static MyClub Club()
    {
        var go = new GameObject("club");
        go.SetActive(false);
        go.transform.position = new Vector3(0, 1.5f, 2);
        var bounds = go.AddComponent<BoxCollider>();
        bounds.size = new Vector3(4, 3.2f, 4);
        bounds.isTrigger = true;
        go.layer = 2;
        var club = go.AddComponent<MyClub>();
        var floorGo = new GameObject("floor");
        floorGo.transform.SetParent(go.transform, false);
        floorGo.transform.localPosition = new Vector3(0, -1.5f, 0);
        var mesh = new Mesh { vertices = new[] { new Vector3(-2, 0, -2), new Vector3(-2, 0, 2), new Vector3(2, 0, 2), new Vector3(2, 0, -2) } };
        mesh.triangles = new[] { 0, 1, 2, 0, 2, 3 };
        mesh.RecalculateBounds();
        floorGo.AddComponent<MeshFilter>().sharedMesh = mesh;
        floorGo.AddComponent<MeshRenderer>();
        var wall = floorGo.AddComponent<CustomizedWall>();
        wall.sizeX = wall.sizeY = 1;
        Set(club, "floor", floorGo.AddComponent<WashableFloor>());
        club.walls = new[] { wall };
        var door = new GameObject("door").transform;
        door.SetParent(go.transform, false);
        door.localPosition = new Vector3(0, -1.5f, -2.5f);
        Set(club, "doorPosition", door);
        go.SetActive(true);
        return club;
    }

    // A tile box prefab of a kind (0 floor, 1 ceiling, 2 roll) with tile 0.
    static void TileBox(int id, int kind)
    {
        var item = GameScene.Item(id);
        item.GetComponent<MeshFilter>().sharedMesh.uv = new Vector2[8];
        item.gameObject.AddComponent<TileBox>().id = kind;
    }

    // A computer table prefab (id) and its parts (id + 1...: monitor, pc, keyboard, mouse, headphone,
    // seat), all of rating 1. The table is 1.2 x 0.75 x 0.6 m with its slots (triggers, table space):
    // monitor back left to middle, keyboard/mouse/headphone front, pc back right on the top; the seat
    // before it. A customer's seat sets the monitor and keyboard in the middle, inside their slots.
    internal static void Desk(int id)
    {
        var table = Part<ComputerTable>(id, new Vector3(1.2f, 0.75f, 0.6f));
        Set(table, "foodPositions_t", new[] { -0.45f, 0.45f, 0.3f }.Select(x => Child("food", table.transform, new Vector3(x, 0.8f, 0.15f))).ToArray());
        table.restPos = Child("restPos", table.transform, new Vector3(0, 0, -0.65f));
        table.checkCollid_c = Slot(table, new Vector3(0, 0.8f, -0.2f), new Vector3(1.4f, 1.6f, 1.6f));
        table.monitor_c = Slot(table, new Vector3(-0.15f, 1f, 0.1f), new Vector3(0.8f, 0.5f, 0.4f));
        table.keyMouse_c = Slot(table, new Vector3(0.05f, 0.9f, -0.15f), new Vector3(1f, 0.3f, 0.5f));
        table.pc_c = Slot(table, new Vector3(0.45f, 1f, 0.15f), new Vector3(0.3f, 0.5f, 0.3f));
        table.seat_c = Slot(table, new Vector3(0, 0.3f, -0.65f), new Vector3(0.6f, 0.6f, 0.5f));
        var monitor = Part<MonitorClub>(id + 1, Vector3.zero);
        Child("display", monitor.transform, Vector3.zero).gameObject.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("screen"));
        var pc = Part<PcClub>(id + 2, Vector3.zero);
        pc.gameObject.AddComponent<TechnicItem>().mats = new Material[0];
        pc.gameObject.AddComponent<PCBlock>().wireRenderer = Child("wires", pc.transform, Vector3.zero).gameObject.AddComponent<MeshFilter>();
        Part<KeyboardClub>(id + 3, Vector3.zero);
        Part<MouseClub>(id + 4, Vector3.zero);
        Part<HeadphoneClub>(id + 5, Vector3.zero);
        var seat = Part<ClubSeat>(id + 6, Vector3.zero);
        Set(seat, "standPos", Child("standPos", seat.transform, Vector3.zero));
    }

    // Puts the parts of a desk (see Desk) on a table standing at (0, 0, 1.6): monitor, pc, a keyboard on
    // the floor beside it (clear of its slot), keyboard, mouse, headphone, seat, and a second mouse in
    // the keyboard's slot. Returns them in that order (without the pc when pc is false).
    static ComputerItem[] DeskParts(GameScene scene, int id, bool pc = true)
    {
        var kinds = new[] { 1, 2, 3, 3, 4, 5, 6, 4 };
        var at = new[] { new Vector3(-0.35f, 0.75f, 1.7f), new Vector3(0.45f, 0.75f, 1.75f), new Vector3(0.5f, 0, 0.9f),
            new Vector3(0, 0.75f, 1.45f), new Vector3(-0.25f, 0.75f, 1.45f), new Vector3(0.3f, 0.75f, 1.45f), new Vector3(0, 0, 0.95f),
            new Vector3(0.15f, 0.75f, 1.6f) };
        var parts = new ComputerItem[at.Length];
        for (int i = 0; i < at.Length; i++)
        {
            if (kinds[i] == 2 && !pc) continue;
            parts[i] = scene.loader.CreateItem(id + kinds[i]).GetComponent<ComputerItem>();
            Put(scene, parts[i].GetComponent<Item>(), at[i]);
        }
        return parts;
    }

    // The club with a complete desk at (0, 0, 1.6) whose PC is ComputerJobTests' case: assembled, its
    // disk holding the games customers pick from (StreetWalker.appPlayDataArr), switched on, then set
    // in the desk's pc slot and placed as the club places its equipment. around adds to the scene the
    // case makes (the phone, say) before it is furnished for the club.
    static (GameScene, MyClub, ComputerTable) WorkingDesk(System.Action<GameScene> around = null)
    {
        Desk(310);
        var club = Club();
        var pc = new ComputerJobTests.Pc(500);
        around?.Invoke(pc.scene);
        var scene = Furnish(pc.scene);
        foreach (var t in ComputerJobTests.Pc.Parts) pc.Fit(t);
        var disk = pc.block.hdds[0].diskDat = new DiskData();
        foreach (var (app, _, _) in StreetWalker.appPlayDataArr)
            disk.AddApp(new DiskData.AppWrapper { name = app, specifications = new DiskData.AppSpecifications { cpCf = 1, gpCf = 1, ramGb = 4 } });
        pc.Switch();
        var table = scene.loader.CreateItem(310).GetComponent<ComputerTable>();
        Put(scene, table.GetComponent<Item>(), new Vector3(0, 0, 1.6f));
        DeskParts(scene, 310, false);
        var clubPc = pc.block.gameObject.AddComponent<PcClub>();
        pc.block.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
        pc.block.transform.position = table.pc_c.bounds.center;
        EngineLoop.Step();
        clubPc.Place();
        EngineLoop.Step();
        return (scene, club, table);
    }

    // The club page as a window among the phone's: its computers and reviews tabs, each a club list
    // (its row template first) and a detail page (back, pager, rows with their template); the rating,
    // smile and review counts; the yes/no question.
    static ClubPage Page(PhoneScene p)
    {
        var w = PhoneScene.N(p.phone.windowsRoot, "club~");
        w.gameObject.SetActive(false);
        var page = w.gameObject.AddComponent<ClubPage>();
        PhoneScene.N(w, "tabs~/computers!/i#");
        Set(page, "lowpanelsPivot", PhoneScene.N(w, "tabs~/reviews!/i#").parent.parent);
        var comp = PhoneScene.N(w, "computers~");
        Set(page, "computersPivot", comp);
        Set(page, "clubPref", PhoneScene.Pref(PhoneScene.N(comp, "list~"), "!", "name", "x~", "lock!"));
        var row = PhoneScene.Pref(PhoneScene.N(Detail(comp), "rows~"), "~", "name", "tarif~/bar#", "tarif~/text", "status", "collmoney", "kick!", "disable!/text");
        Set(row.transform.Find("tarif").gameObject.AddComponent<FloatingBar>(), "imag", row.transform.Find("tarif/bar").GetComponent<Image>());
        Set(page, "computerPref", row);
        var rev = PhoneScene.N(w, "reviews~");
        Set(page, "reviewsPivot", rev);
        Set(page, "reviewClubPref", PhoneScene.Pref(PhoneScene.N(rev, "list~"), "!", "name", "bar~/fill#"));
        var detail = Detail(rev);
        Set(page, "reviewPref", PhoneScene.Pref(PhoneScene.N(detail, "rows~"), "~", "name", "words", "date", "rating*"));
        Set(page, "posnegReviews", new[] { PhoneScene.C<Text>(detail, "pos"), PhoneScene.C<Text>(detail, "neg") });
        Set(page, "smileImage", PhoneScene.C<Image>(detail, "smile#"));
        Set(page, "smile", Enumerable.Range(0, 3).Select(i => Resources.Load<Sprite>("smile" + i)).ToArray());
        Set(page, "rater", PhoneScene.Rating(detail));
        Set(page, "lockSprites", new[] { Resources.Load<Sprite>("locked"), Resources.Load<Sprite>("open") });
        Set(page, "tarifColor", new Gradient());
        var ask = PhoneScene.N(w, "ask~");
        foreach (var n in new[] { "no!", "yes!", "text" }) PhoneScene.N(ask, "panel~/" + n);
        ask.gameObject.SetActive(false);
        Set(page, "notifier", ask.gameObject);
        return page;
    }

    static Transform Detail(Transform tab)
    {
        var detail = PhoneScene.N(tab, "detail~");
        foreach (var n in new[] { "back!", "page/next!", "page/prev!" }) PhoneScene.N(detail, n);
        return detail;
    }

    // Whether the table draws its checklist of parts over itself.
    static bool Checklist(ComputerTable table) => (bool)Get(table, "descriptorCreated");

    static T Part<T>(int id, Vector3 size) where T : ClubEquipment
    {
        var item = GameScene.Item(id);
        item.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("part"));
        var part = item.gameObject.AddComponent<T>();
        part.rating = 1;
        if (size == Vector3.zero) return part;
        var mesh = item.GetComponent<MeshFilter>().sharedMesh;
        mesh.vertices = mesh.vertices.Select(v => Vector3.Scale(v * 5, size) + Vector3.up * size.y / 2).ToArray();
        mesh.RecalculateBounds();
        var box = item.GetComponent<BoxCollider>();
        (box.size, box.center) = (size, Vector3.up * size.y / 2);
        return part;
    }

    // A trigger on the layer the player's casts leave out.
    static BoxCollider Slot(Component table, Vector3 center, Vector3 size)
    {
        var slot = Child("slot", table.transform, Vector3.zero).gameObject.AddComponent<BoxCollider>();
        (slot.center, slot.size, slot.isTrigger) = (center, size, true);
        slot.gameObject.layer = 2;
        return slot;
    }

    static Transform Child(string name, Transform parent, Vector3 position)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = position;
        return t;
    }

    // The street: ground around the club (just below its floor), linked points (each to the next and
    // back), a walker with its feet 0.1 m to each side and the hand it holds food in, and the pedestrian
    // manager; started.
    static StreetWalker Street(params Vector3[] at)
    {
        var ground = new GameObject("ground").AddComponent<BoxCollider>();
        (ground.center, ground.size) = (new Vector3(0, -0.06f, -25), new Vector3(60, 0.1f, 70));
        var points = at.Select(p => Child("point", null, p).gameObject.AddComponent<LinkedPoint>()).ToArray();
        for (int i = 0; i < points.Length; i++)
            points[i].linkedpoints = points.Where((p, j) => System.Math.Abs(i - j) == 1).ToArray();
        var go = new GameObject("walker");
        go.SetActive(false);
        go.AddComponent<NavMeshAgent>();
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        var dirt = Child("dirt", go.transform, Vector3.zero).gameObject.AddComponent<DirtSpawner>();
        dirt.feet = new[] { Child("left", go.transform, Vector3.left * 0.1f), Child("right", go.transform, Vector3.right * 0.1f) };
        var walker = go.AddComponent<StreetWalker>();
        walker.dirtspawner = dirt;
        Set(walker, "itemBindTransform", Child("hand", go.transform, new Vector3(0.3f, 1, 0.2f)));
        go.SetActive(true);
        new GameObject("PedestrManager").AddComponent<PedestrManager>();
        EngineLoop.Step();
        return walker;
    }

    static WashableFloor Floor(MyClub club) => club.GetComponentInChildren<WashableFloor>();

    // Tiles the first cells of the near row with the given tile ids.
    static void Tiles(CustomizedWall wall, params int[] ids)
    {
        for (int i = 0; i < ids.Length; i++) wall.PlaceWall(Tri(wall, i, 0), ids[i]);
    }

    // The first triangle of a cell.
    static int Tri(CustomizedWall wall, int col, int row) =>
        Enumerable.Range(0, 100).First(t => wall.GetCell(t).id == row * 4 + col);

    // The player puts an item down at a point: takes it, aims, turns put mode on and clicks.
    internal static void Put(GameScene scene, Item item, Vector3 point)
    {
        Hold(scene, item);
        Aim(scene, point);
        Click(Controls.PutMode);
        Click(KeyCode.Mouse0);
        EngineLoop.Run(0.5f);
    }

    // The player takes an item into the hand.
    static void Hold(GameScene scene, Item item)
    {
        item.transform.position = scene.player.transform.position + scene.player.transform.forward * 0.8f + Vector3.up * 0.5f;
        scene.LookAt(item);
        Click(Controls.Interact);
        EngineLoop.Run(1f);
    }

    // Aims at the centre of a cell of a 1 m grid (column, row from the near left corner) and clicks.
    static void Use(GameScene scene, CustomizedWall wall, int col, int row)
    {
        Aim(scene, wall.transform.TransformPoint(new Vector3(col - 1.5f, 0, row - 1.5f)));
        Click(KeyCode.Mouse0);
    }

    static void Aim(GameScene scene, Vector3 point)
    {
        var mark = new GameObject("mark").transform;
        mark.position = point;
        scene.LookAt(mark);
        Object.Destroy(mark.gameObject);
    }

    static void Click(KeyCode key)
    {
        EngineLoop.Press(key);
        EngineLoop.Step();
        EngineLoop.Release(key);
        EngineLoop.Step();
    }
}
