using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The world's own upkeep: junk spawning, bins, ships and birds, LOD, fans; and the
// components no other file calls but that a scene can hold.
public class WorldJobTests : TestBase
{
    // The tutorial, opened as the menu's training game: four stages in order, each at its spawn with
    // its hints, key icon and marker, each ending when its condition is met; then the session ends
    // and the game scene loads.
    [Fact]
    public void TutorialRunsItsFourStagesInOrderAndThenLoadsTheGameScene()
    {
        var t = new Tutorial();
        var s = t.scene;
        var table = t.Stage<ComputerTable>(0, "table");
        Assert.Equal(t.spawns[0], s.player.transform.position, new Near(0.1f));
        Assert.Equal((Language.ReadSentence(7000), true, false), (t.hint.text, t.key.enabled, t.marker.activeSelf));
        Assert.Same(s.descriptor.GetIco(Controls.MebelMode), t.key.sprite);
        // The desk: the marker on the table (pinned to the edge while it lies aside, hidden behind).
        GameScene.Tap(Controls.MebelMode);
        EngineLoop.Step();
        Assert.Equal((Language.ReadSentence(7001), false, true), (t.hint.text, t.key.enabled, t.marker.activeSelf));
        var view = s.player.cam.WorldToViewportPoint(table.transform.position + Vector3.up * 0.3f);
        Assert.Equal(new Vector3(view.x * Screen.width, view.y * Screen.height, 0), t.marker.transform.position, new Near(20));
        table.transform.position = new Vector3(30, 0, 0);
        EngineLoop.Step();
        Assert.Equal(0.98f * Screen.width, t.marker.transform.position.x, 1);
        table.transform.position = new Vector3(0, 0, -10);
        EngineLoop.Step();
        Assert.False(t.marker.activeSelf);
        s.player.transform.position = Vector3.zero;
        ClubJobTests.Put(s, table.GetComponent<Item>(), new Vector3(0, 0, 1.6f));
        Assert.Equal(Language.ReadSentence(7009), t.hint.text);
        EngineLoop.Run(2.1f);
        Assert.Equal(Language.ReadSentence(7004), t.hint.text);
        foreach (var (part, slot) in new (string, Collider)[] { ("monitor", table.monitor_c), ("keyboard", table.keyMouse_c), ("mouse", table.keyMouse_c), ("pc", table.pc_c), ("seat", table.seat_c) })
        {
            var at = slot.bounds.center;
            ClubJobTests.Put(s, t.Stage<Component>(0, part).GetComponent<Item>(), new Vector3(at.x - (part == "mouse" ? 0.3f : 0), part == "seat" ? 0 : 0.75f, at.z));
        }
        Assert.Equal(Language.ReadSentence(7010), t.hint.text);
        // The desk's PC, its parts attached as fitting attaches them, is switched on.
        var deskPc = t.Stage<PcClub>(0, "pc");
        foreach (var part in ComputerJobTests.Pc.Parts.Where(p => p != typeof(MotherBoard)))
            t.pc.Part(part).GetComponent<TechnicItem>().AttachItem(deskPc.GetComponent<TechnicItem>());
        MoneyJobTests.Interact(s, deskPc.transform.Find("switch"));
        Assert.True(deskPc.runned);
        Assert.Equal(Language.ReadSentence(7011), t.hint.text);
        EngineLoop.Run(2.1f);
        // The PC: parts taken and fitted by hand, the screwdriver aimed at the cooler, the cover, the
        // motherboard, the power supply and the drive in turn.
        Assert.Equal(t.spawns[1], s.player.transform.position, new Near(0.1f));
        Assert.Equal(Language.ReadSentence(7013), t.hint.text);
        foreach (var (part, place) in new[] { ("ram", "ramPlace"), ("processor", "cpuPlace"), ("videoCard", "gpuPlace") })
        {
            t.pc.Hold(t.Stage<Component>(1, part));
            s.LookAt(t.Stage<Transform>(1, place));
            EngineLoop.Step();
            t.pc.Fit();
        }
        Assert.Equal(Language.ReadSentence(7016), t.hint.text);
        t.pc.Hold(t.Stage<Component>(1, "vertka"));
        foreach (var part in new[] { "cooler", "cap", "motherBoard", "powerBlock", "hdd" })
        {
            var tech = t.Stage<TechnicItem>(1, part);
            s.LookAt(tech);
            EngineLoop.Run(0.1f);
            if (part == "cap") GameScene.Tap(Controls.MouseHit);
            else tech.AttachItem(t.pc.block.GetComponent<TechnicItem>());
            EngineLoop.Step();
        }
        Assert.Equal(Language.ReadSentence(7011), t.hint.text);
        GameScene.Tap(Controls.Throw);
        EngineLoop.Run(2.1f);
        Assert.Equal(t.spawns[2], s.player.transform.position, new Near(0.1f));
        Assert.Equal(Language.ReadSentence(7022), t.hint.text);
        // The phone: walk up to the RAM, open the camera, zoom, shoot it, leave the camera (the right
        // mouse button shown) and place an advert on Ibay.
        var p = t.phone;
        EngineLoop.SetAxis("Vertical", 1);
        EngineLoop.Run(1);
        EngineLoop.SetAxis("Vertical", 0);
        Assert.Equal(Language.ReadSentence(7023), t.hint.text);
        p.OpenApp(0);
        GameScene.Click(p.camPage.button.gameObject);
        EngineLoop.Run(0.3f);
        s.LookAt(t.Stage<Component>(2, "processor"));
        EngineLoop.Step();
        EngineLoop.SetAxis("Mouse ScrollWheel", 1);
        EngineLoop.Run(0.5f);
        EngineLoop.SetAxis("Mouse ScrollWheel", 0);
        GameScene.Tap(KeyCode.Mouse0);
        EngineLoop.Step();
        Assert.Equal((Language.ReadSentence(7029), true), (t.hint.text, t.key.enabled));
        Assert.Same(s.descriptor.GetIco(KeyCode.Mouse1), t.key.sprite);
        GameScene.Tap(KeyCode.Mouse1);
        GameScene.Click(p.home.gameObject);
        EngineLoop.Run(0.5f);
        p.OpenApp(2);
        GameScene.Click(p.ibay.window.Find("lowpanel/sells").gameObject);
        GameScene.Click(p.ibay.window.Find("pageSells/place").gameObject);
        PhoneJobTests.ChoosePhoto(p);
        p.ibay.setAdvert.inpfield.text = "100";
        GameScene.Click(p.ibay.setAdvert.placeAdvert.gameObject);
        EngineLoop.Step();
        Assert.Equal(Language.ReadSentence(7011), t.hint.text);
        GameScene.Tap(KeyCode.Alpha1);
        EngineLoop.Run(2.1f);
        // The vending machine: put it in the club, open its door, put the product in and close it.
        Assert.Equal(t.spawns[3], s.player.transform.position, new Near(0.1f));
        Assert.Equal(Language.ReadSentence(7033), t.hint.text);
        var machine = t.Stage<VendingMachineClub>(3, "clubMachine");
        ClubJobTests.Put(s, machine.GetComponent<Item>(), new Vector3(-1.4f, 0, 2.8f));
        var door = t.Stage<GameObject>(3, "door").GetComponent<DynamicDoor>();
        MoneyJobTests.Interact(s, door);
        Assert.Equal(Language.ReadSentence(7035), t.hint.text);
        ClubJobTests.Put(s, t.Stage<Item>(3, "product"), machine.transform.Find("shelf").position + new Vector3(0.17f, -0.175f, 0));
        MoneyJobTests.Interact(s, door);
        EngineLoop.Step();
        Assert.Equal(Language.ReadSentence(7032), t.hint.text);
        EngineLoop.Run(2.1f);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
        GameScene.AssertNoErrors();
    }

    // Junk appears at its pivot every ~10 s and is removed once it has lain in the area for its
    // lifetime; a piece carried out of the area is left alone.
    [Fact]
    public void RandomItemSpawnerSpawnsJunkAndRemovesWhatOutlivesItsLifetimeInTheArea()
    {
        var prefab = GameScene.Item(5);
        GameScene.Build();
        var spawner = Add<RandomItemSpawner>();
        var pivot = Child(spawner.transform, "pivot", new Vector3(0, 0.5f, 0), Vector3.one);
        Child(spawner.transform, "area", new Vector3(0, 1, 0), new Vector3(4, 2, 4));
        var junk = new RandomItemSpawner.RandomItem { itm = prefab, spawnTime = 10, lifeTime = 20, spawnPivot = new[] { pivot } };
        junk.OnAfterDeserialize();
        Set(spawner, "itemPrefs", new[] { junk });
        Item Spawned() => Object.FindObjectsOfType<Item>().OrderBy(i => i.GetInstanceID()).LastOrDefault();

        Assert.True(EngineLoop.RunUntil(() => Spawned() != null, 12, 0.1f));
        var first = Spawned();
        Assert.Equal(pivot.position, first.transform.position);
        first.transform.position = new Vector3(10, 0, 0);
        Assert.True(EngineLoop.RunUntil(() => Spawned() != first, 15, 0.1f));
        var second = Spawned();
        float born = Time.time;
        Assert.True(EngineLoop.RunUntil(() => second == null, 30, 0.1f));
        Assert.InRange(Time.time - born, 19, 26);
        Assert.True(first != null);
        GameScene.AssertNoErrors();
    }

    // Every 5 s the bin removes the items inside it, but only while the player neither sees it nor
    // stands within 12 units; other objects in it stay.
    [Fact]
    public void TrashEmptiesItsBinOnlyOutOfThePlayersSightAndReach()
    {
        var prefab = GameScene.Item(5);
        var scene = GameScene.Build();
        var bin = Scenery.Box("bin", Vector3.one, new Vector3(0, 0.5f, 20));
        Set(bin.gameObject.AddComponent<Trash>(), "rend", bin);
        var item = scene.loader.CreateItem(5);
        item.transform.position = bin.transform.position;
        var other = Scenery.Box("cup", Vector3.one * 0.2f, bin.transform.position).gameObject;
        other.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        other.layer = CachedLayers.hand;

        EngineLoop.Run(6, 0.1f);
        Assert.True(item != null);
        scene.player.transform.rotation = Quaternion.Euler(0, 180, 0);
        scene.player.transform.position = new Vector3(0, 0, 10);
        EngineLoop.Run(6, 0.1f);
        Assert.True(item != null);
        scene.player.transform.position = Vector3.zero;
        EngineLoop.Run(6, 0.1f);
        Assert.True(item == null);
        Assert.True(other != null);
        GameScene.AssertNoErrors();
    }

    // Both fly forward (the ship a distance per physics step, the birds per second) and remove
    // themselves after their time is up, but not while their renderer is in view.
    [Fact]
    public void AirShipAndBirdFlockFlyOnAndRemoveThemselvesOnlyOutOfSight()
    {
        var cam = Add<Camera>();
        var ship = Scenery.Box("ship", Vector3.one, new Vector3(0, 0, 30)).gameObject.AddComponent<AirShip>();
        ship.flasher = ship.GetComponent<MeshRenderer>();
        ship.flasher.sharedMaterial = new Material(Shader.Find("flash"));
        ship.lightcurve = AnimationCurve.Linear(0, 0, 1, 1);
        ship.speed = 0.001f;
        ship.transform.rotation = Quaternion.Euler(0, 90, 0);
        var birds = Scenery.Box("birds", Vector3.one, new Vector3(0, 0, 50)).gameObject.AddComponent<BirdFlock>();
        birds.checkren = birds.GetComponent<MeshRenderer>();
        birds.speed = 0.1f;
        birds.transform.rotation = Quaternion.Euler(0, -90, 0);

        EngineLoop.Run(100, 0.1f);
        Assert.Equal(-10, birds.transform.position.x, 1);
        EngineLoop.Run(170, 0.1f);
        Assert.True(ship != null && birds != null);
        Assert.Equal(13.5f, ship.transform.position.x, 1);
        cam.transform.rotation = Quaternion.Euler(0, 180, 0);
        EngineLoop.Step(0.1f);
        Assert.True(ship == null && birds == null);
        GameScene.AssertNoErrors();
    }

    // Objects show within their cellView cells of the player's cell and hide beyond it, switching
    // as the player walks from one end to the other.
    [Fact]
    public void CellLODManagerShowsObjectsNearThePlayersCellAndHidesFarOnes()
    {
        var scene = GameScene.Build();
        var near = CellObject(Vector3.zero);
        var far = CellObject(new Vector3(50, 0, 0));
        EngineLoop.Run(1.5f, 0.1f);
        Assert.True(near.enabled);
        Assert.False(far.enabled);
        scene.player.transform.position = new Vector3(50, 0, 0);
        EngineLoop.Run(0.5f, 0.1f);
        Assert.False(near.enabled);
        Assert.True(far.enabled);
        GameScene.AssertNoErrors();
    }

    // A LOD group shows its items (components or whole objects) while the player is within its
    // distance and hides them beyond it.
    [Fact]
    public void ObjectLODShowsLODItemsWhileThePlayerIsWithinTheirGroupsDistance()
    {
        var scene = GameScene.Build();
        Add<LODSub>().transform.position = new Vector3(30, 0, 0);
        var part = Scenery.Box("part", Vector3.one, new Vector3(30, 0, 1));
        part.gameObject.AddComponent<LODItem>().beh = new Component[] { part };
        var whole = Scenery.Box("whole", Vector3.one, new Vector3(30, 0, -1)).gameObject;
        whole.AddComponent<LODItem>().hideGameObject = true;
        EngineLoop.Run(0.5f, 0.1f);
        Assert.False(part.enabled);
        Assert.False(whole.activeSelf);
        scene.player.transform.position = new Vector3(20, 0, 0);
        EngineLoop.Run(0.5f, 0.1f);
        Assert.True(part.enabled);
        Assert.True(whole.activeSelf);
        GameScene.AssertNoErrors();
    }

    // A graphics card's pieces are baked into its own mesh (the child objects go, LOD 0 keeps its own
    // renderer): the bare card while loose, with its fitted look (a second piece) in the case.
    [Fact]
    public void PCLodShowsTheGpusFittedMeshInTheCaseAndItsBareMeshOutside()
    {
        var pc = new ComputerJobTests.Pc(psuWatt: 500);
        var prefab = Resources.Load<Gpu>("Items/item203");
        var board = Scenery.Box("board", Vector3.one * 0.1f, Vector3.zero);
        var fan = Scenery.Box("fan", Vector3.one * 0.1f, new Vector3(0, 0.1f, 0));
        board.transform.SetParent(prefab.transform, false);
        fan.transform.SetParent(prefab.transform, true);
        Set(prefab, "pclod", new PCLod { defMeshes = new[] { board.GetComponent<MeshFilter>() }, pcMeshes = new[] { board, fan }.Select(r => r.GetComponent<MeshFilter>()).ToArray() });
        prefab.gameObject.AddComponent<LODGroup>().SetLODs(new[] { new LOD(0.5f, new Renderer[] { board, fan }) });
        var gpu = pc.Part<Gpu>();
        var filter = gpu.GetComponent<MeshFilter>();
        EngineLoop.Step();
        Assert.Equal((8, 0.05f), (filter.sharedMesh.vertexCount, filter.sharedMesh.vertices.Max(v => v.y)));
        Assert.Single(gpu.GetComponentsInChildren<MeshFilter>());
        Assert.Equal(new Renderer[] { gpu.GetComponent<MeshRenderer>() }, gpu.GetComponent<LODGroup>().GetLODs()[0].renderers);
        pc.Hold(gpu);
        pc.scene.LookAt(pc.Slot<Gpu>());
        EngineLoop.Step();
        pc.Fit();
        Assert.Equal((16, 0.15f), (filter.sharedMesh.vertexCount, filter.sharedMesh.vertices.Max(v => v.y)));
        gpu.GetComponent<TechnicItem>().DetachItem();
        Assert.Equal(8, filter.sharedMesh.vertexCount);
        GameScene.AssertNoErrors();
    }

    [Fact]
    public void RoofFanTurnsByItsRatePerSecond()
    {
        var fan = Add<RoofFan>();
        fan.perSecRot = new Vector3(0, 90, 0);
        EngineLoop.Run(0.5f, 0.02f);
        Assert.Equal(45, fan.transform.localEulerAngles.y, 0);
    }

    // A 10 x 10 floor of unit quads; a wall across it leaves a gap at z > 3 that the path goes
    // through; a moving obstacle closing the gap leaves no path until it moves away.
    [Fact]
    public void PathFinderFindsAPathAroundItsObstacles()
    {
        var finder = Floor();
        var wall = Add<StaticObstacle>();
        wall.path = finder;
        wall.transform.position = new Vector3(0, 0, -1);
        wall.extents = new Vector3(0.5f, 0.5f, 4);
        EngineLoop.Step();
        var path = FindPath(finder);
        Assert.NotNull(path);
        Assert.Equal(new Vector3(-3, 0, 0), path[0], new Near(0.6f));
        Assert.Equal(new Vector3(3, 0, 0), path[^1], new Near(0.6f));
        Assert.Contains(path, p => p.z > 3 && Mathf.Abs(p.x) < 1);
        Assert.DoesNotContain(path, p => p.z < 3 && Mathf.Abs(p.x) < 0.5f);

        var door = new GameObject("door");
        door.SetActive(false);
        door.transform.position = new Vector3(0, 0, 4.25f);
        var closer = door.AddComponent<PathObstacle>();
        closer.path = finder;
        closer.extents = new Vector3(0.5f, 0.5f, 1);
        door.SetActive(true);
        EngineLoop.Step();
        Assert.Null(FindPath(finder));
        door.transform.position = new Vector3(4, 0, 10);
        EngineLoop.Step();
        Assert.NotNull(FindPath(finder));
        GameScene.AssertNoErrors();
    }

    // The grid covers the floor in the floor's own space, scaled too; a path steps only between
    // neighbouring cells (a column's last row does not lead to the next column's first), a target past
    // the last cell takes that cell, and a start off the floor finds no path.
    [Fact]
    public void PathFinderGridCoversItsFloorAndLinksOnlyNeighbouringCells()
    {
        var path = FindPath(Floor(2));
        Assert.Equal(new Vector3(-3, 0, 0), path[0], new Near(0.6f));
        Assert.Equal(new Vector3(3, 0, 0), path[^1], new Near(0.6f));
        var finder = Floor();
        path = FindPath(finder, new Vector3(-3, 0, -4.5f), new Vector3(-2.5f, 0, 5));
        Assert.All(path.Skip(1).Zip(path), p => Assert.InRange((p.First - p.Second).magnitude, 0, 1));
        Assert.Equal(new Vector3(4.5f, 0, -4.5f), FindPath(finder, end: new Vector3(4.8f, 0, -4.8f))[^1], new Near(0.01f));
        Assert.Null(FindPath(finder, start: new Vector3(-5, 0, 0)));
        GameScene.AssertNoErrors();
    }

    // H and N shift every root object 10 units along -x and back; while a non-floater has no ground
    // within 10 units below it, the keys do nothing, and for 2 s after.
    [Fact]
    public void TestFloatShiftsTheWorldByKeysUnlessSomethingHasNoGroundBelow()
    {
        Add<TESTFLOAT>().floater = true;
        var other = new GameObject("other").transform;
        GameScene.Tap(KeyCode.H);
        Assert.Equal(-10, other.position.x);
        GameScene.Tap(KeyCode.N);
        Assert.Equal(0, other.position.x);
        var faller = Add<TESTFLOAT>();
        EngineLoop.Step();
        GameScene.Tap(KeyCode.H);
        Assert.Equal(0, other.position.x);
        Object.Destroy(faller.gameObject);
        EngineLoop.Run(1.5f, 0.1f);
        GameScene.Tap(KeyCode.H);
        Assert.Equal(0, other.position.x);
        EngineLoop.Run(0.6f, 0.1f);
        GameScene.Tap(KeyCode.H);
        Assert.Equal(-10, other.position.x);
    }

    [Fact]
    public void TestWhistleLoopsItsClipFromStart()
    {
        var whistle = Add<TestWhistle>();
        whistle.clip = Resources.Load<AudioClip>("whistle");
        EngineLoop.Run(30, 0.5f);
        var source = whistle.GetComponent<AudioSource>();
        Assert.Same(whistle.clip, source.clip);
        Assert.True(source.isPlaying);
    }

    // The body is dropped at once; it is grounded while a floor lies within half its height plus
    // 0.12 below its centre; Move sets the velocity to ten times mass; Disable makes the capsule a
    // trigger and Enable solid again.
    [Fact]
    public void RigidControllerDropsAtOnceFeelsTheGroundAndMovesByMass()
    {
        Scenery.Box("floor", new Vector3(10, 1, 10), new Vector3(0, -0.5f, 0)).gameObject.AddComponent<BoxCollider>();
        var body = new GameObject("body");
        body.transform.position = new Vector3(0, 1.05f, 0);
        body.AddComponent<Rigidbody>().mass = 2;
        var capsule = body.AddComponent<CapsuleCollider>();
        body.SetActive(false);
        var rc = body.AddComponent<RigidController>();
        rc.height = 2;
        body.SetActive(true);
        var rigid = body.GetComponent<Rigidbody>();
        Assert.Equal(-30000, rigid.velocity.y);
        Assert.True(rc.isGrounded);
        body.transform.position = new Vector3(0, 1.2f, 0);
        Assert.False(rc.isGrounded);
        rc.Move(Vector3.forward);
        Assert.Equal(new Vector3(0, 0, 20), rigid.velocity);
        rc.Disable();
        Assert.True(capsule.isTrigger);
        rc.Enable();
        Assert.False(capsule.isTrigger);
    }

    // A CRigid body falls by the manager's hand with physics off, stops on the floor and is then
    // given back to physics.
    [Fact]
    public void CRigidFallsOntoTheFloorAndThenBelongsToPhysicsAgain()
    {
        Scenery.Box("floor", new Vector3(10, 1, 10), new Vector3(0, -0.5f, 0)).gameObject.AddComponent<BoxCollider>();
        Add<CRigidManager>();
        var body = new GameObject("body");
        body.transform.position = new Vector3(0, 2, 0);
        var rigid = body.AddComponent<Rigidbody>();
        body.AddComponent<BoxCollider>();
        body.AddComponent<CRigid>();
        Assert.True(rigid.isKinematic);
        EngineLoop.Run(1, 0.02f);
        Assert.Equal(0.5f, body.transform.position.y, 2);
        Assert.True(!rigid.isKinematic && rigid.detectCollisions && rigid.useGravity);
        Assert.True(body.GetComponent<CRigid>() == null);
    }

    // Each leg over ground pushes the body up with its spring force (1400 at no distance, 0 at 1.1;
    // the damper adds nothing while the leg keeps its length) and turns its joints to the foothold.
    [Fact]
    public void RobotMuscleLegsPushTheBodyUpFromTheGround()
    {
        var floor = Scenery.Box("floor", new Vector3(10, 1, 10), new Vector3(0, -0.5f, 0)).gameObject;
        floor.AddComponent<BoxCollider>();
        floor.layer = 8;
        var robot = new GameObject("robot");
        robot.transform.position = new Vector3(0, 1, 0);
        var rigid = robot.AddComponent<Rigidbody>();
        rigid.mass = 10;
        robot.SetActive(false);
        var muscle = robot.AddComponent<RobotMuscle>();
        muscle.left_leg = Leg(robot.transform, -0.3f);
        muscle.right_leg = Leg(robot.transform, 0.3f);
        muscle.pointer = robot.transform;
        robot.SetActive(true);
        EngineLoop.Step(0.04f);
        var v = rigid.velocity.y;
        EngineLoop.Step(0.02f);
        Assert.Equal(2 * 700 / 10f * 0.02f, rigid.velocity.y - v, 3);
        var knee = muscle.left_leg.leg.GetChild(0);
        Assert.NotEqual(Quaternion.identity, knee.localRotation);
        robot.transform.position = new Vector3(0, 3, 0);
        v = rigid.velocity.y;
        EngineLoop.Step(0.02f);
        Assert.Equal(v, rigid.velocity.y);
    }

    // The painter starts with the sponge on its detail (that tool's buffer on the camera); a key (as
    // IMGUI sends it) switches to another tool's buffer, one at a time; while painting, the brush
    // plane sits where the mouse ray meets the detail, its forward in the surface.
    [Fact]
    public void TexturePaintAttachesOneToolBufferAndFollowsTheMouseOnItsDetail()
    {
        var cam = Add<Camera>();
        var paint = new GameObject("paint");
        paint.SetActive(false);
        var tp = paint.AddComponent<TexturePaint>();
        (tp.cam, tp.plane) = (cam, new GameObject("plane"));
        tp.modifyTexture = tp.sprayDetail = tp.BrushDetail = tp.SpongeDetail = tp.BlurDetail = Shader.Find("paint");
        var box = Scenery.Box("detail", Vector3.one, new Vector3(0, 0, 3));
        box.gameObject.SetActive(false);
        box.sharedMaterial = new Material(Shader.Find("detail"));
        box.gameObject.AddComponent<BoxCollider>();
        tp.det = box.gameObject.AddComponent<Detail>();
        tp.det.resolution = 16;
        paint.SetActive(true);
        box.gameObject.SetActive(true);
        var buffers = (System.Collections.IList)Get(cam, "buffers");
        string Tools() => string.Join(",", buffers.Cast<System.Runtime.CompilerServices.ITuple>().Select(b => ((UnityEngine.Rendering.CommandBuffer)b[1]).name));
        EngineLoop.SetMousePosition(new Vector3(Screen.width / 2f, Screen.height / 2f));
        EngineLoop.Step();
        Assert.Equal("sponge_det", Tools());
        Assert.Equal(new Vector3(0, 0, 2.5f), tp.plane.transform.position, new Near(0.001f));
        Assert.Equal(0, Vector3.Dot(tp.plane.transform.forward, Vector3.back), 3);
        Event.current.keyCode = KeyCode.Alpha1;
        EngineLoop.Call(tp, "OnGUI");
        Event.current.keyCode = KeyCode.None;
        Assert.Equal("acidrust_det", Tools());
        box.transform.position = new Vector3(0, 0, -3);
        EngineLoop.Step();
        Assert.Equal(new Vector3(0, 0, 2.5f), tp.plane.transform.position, new Near(0.001f));
    }

    // The mask's mesh is stretched over its rect (a 2 x 1 mesh over 200 x 100: each unit 100), in
    // its color, with the mesh's own triangles.
    [Fact]
    public void TelMaskStretchesItsMeshOverItsRect()
    {
        var mask = UI<TelMask>(Add<Canvas>().transform, new Vector2(200, 100));
        mask.gameObject.SetActive(false);
        var mesh = new Mesh { vertices = new[] { new Vector3(-1, -0.5f), new Vector3(-1, 0.5f), new Vector3(1, 0.5f), new Vector3(1, -0.5f) }, triangles = new[] { 0, 1, 2, 0, 2, 3 } };
        mesh.RecalculateBounds();
        Set(mask, "msh", mesh);
        mask.color = Color.red;
        mask.gameObject.SetActive(true);
        mask.SetVerticesDirty();
        EngineLoop.Step();
        var (verts, tris) = Built(mask);
        Assert.Equal(new[] { new Vector3(-100, -50), new Vector3(-100, 50), new Vector3(100, 50), new Vector3(100, -50) }, verts.Select(v => v.position));
        Assert.All(verts, v => Assert.Equal((Color32)Color.red, v.color));
        Assert.Equal(mesh.triangles, tris);
    }

    // Beside a 40 wide text, the centred line (length 100, indent 3, 2 px thick) is two quads from
    // 3 to 33 units out on each side; a left-aligned one a single quad to its right; no line, no mesh.
    [Fact]
    public void TextFeatureDrawsItsLinesBesideTheText()
    {
        var text = UI<Text>(Add<Canvas>().transform, new Vector2(40, 20));
        var feature = UI<TextFeature>(text.transform, Vector2.zero);
        (feature.line, feature.length, feature.width) = (true, 100, 2);
        EngineLoop.Run(0.05f);
        var (verts, tris) = Built(feature);
        Assert.False(feature.raycastTarget);
        Assert.Equal(new[] { new Vector3(-23, -1), new Vector3(-23, 1), new Vector3(-53, 1), new Vector3(-53, -1),
            new Vector3(23, -1), new Vector3(23, 1), new Vector3(53, 1), new Vector3(53, -1) }, verts.Select(v => v.position), new Near(0.001f));
        Assert.Equal(new[] { 0, 1, 2, 0, 2, 3, 4, 5, 6, 4, 6, 7 }, tris);
        feature.line_alignment = TextFeature.Alignment.Left;
        feature.UpdateData(true);
        EngineLoop.Step();
        (verts, _) = Built(feature);
        Assert.Equal(new[] { 23f, 23, 83, 83 }, verts.Select(v => v.position.x));
        feature.line = false;
        feature.UpdateData(true);
        EngineLoop.Step();
        Assert.Empty(Built(feature).Item1);
    }

    static T UI<T>(Transform parent, Vector2 size) where T : Component
    {
        var go = new GameObject(typeof(T).Name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        ((RectTransform)go.transform).sizeDelta = size;
        return go.AddComponent<T>();
    }

    // The vertices and indices the graphic's last rebuild produced.
    static (System.Collections.Generic.List<UIVertex>, System.Collections.Generic.List<int>) Built(Graphic g)
    {
        var vh = typeof(Graphic).GetField("mesh", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(g);
        return ((System.Collections.Generic.List<UIVertex>)Get(vh, "vertices"), (System.Collections.Generic.List<int>)Get(vh, "indices"));
    }

    static Transform Child(Transform parent, string name, Vector3 localPosition, Vector3 localScale)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = localPosition;
        t.localScale = localScale;
        return t;
    }

    // A box whose renderer the cell LOD hides beyond two cells.
    static MeshRenderer CellObject(Vector3 position)
    {
        var box = Scenery.Box("lod", Vector3.one, position);
        box.gameObject.SetActive(false);
        box.gameObject.AddComponent<CellLOD>().hideComponents = new Component[] { box };
        box.gameObject.SetActive(true);
        return box;
    }

    // The tutorial scene as the menu's training game opens it (the menu's loader kept; the game scene
    // registered for the end): the club of ClubJobTests with a computer table and its parts about the
    // room (the PC with a switch), the club's vending machine (MoneyJobTests) with a base to stand on
    // and a product, the PC case (ComputerJobTests' Pc) with loose parts, a cover, a cooler and a
    // screwdriver, the phone (PhoneScene) with a RAM stick to sell, and the tutorial on the canvas
    // (the hint panel with its text and key icon, the marker) with its four stages, each with its
    // spawn point and the objects it points at.
    class Tutorial
    {
        public readonly GameScene scene;
        public readonly ComputerJobTests.Pc pc;
        public readonly PhoneScene phone;
        public readonly Text hint;
        public readonly Image key;
        public readonly GameObject marker;
        public readonly Vector3[] spawns = { new Vector3(0, 1, -3), new Vector3(10, 1, -0.5f), new Vector3(20, 1, -3), new Vector3(-1.4f, 1, 1.6f) };
        readonly object[] stages = new object[4];

        public T Stage<T>(int i, string field) => (T)Get(stages[i], field);

        public Tutorial()
        {
            Scenes.Register();
            GameScene.Register();
            Steamworks.SteamAPI.SetRunning(true, "persona");
            SceneManager.LoadScene(1);
            EngineLoop.Run(0.2f);
            SceneManager.LoadScene("EducationScene");
            EngineLoop.Step();
            ClubJobTests.Club();
            ClubJobTests.Desk(310);
            var deskPc = Resources.Load<GameObject>("Items/item312");
            deskPc.GetComponent<TechnicItem>().code = 50;
            Child(deskPc.transform, "switch", new Vector3(0, 0.1f, -0.15f), Vector3.one).gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.05f;
            deskPc.transform.Find("switch").gameObject.AddComponent<Switcher>();
            PhoneScene.Prefabs();
            GameScene.Item(1).GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("product"));
            foreach (var (id, y) in new[] { (206, 0.3f), (207, -0.3f) })
            {
                var fixedPart = GameScene.Item(id).gameObject.AddComponent<TechnicItem>();
                (fixedPart.code, fixedPart.parentcode, fixedPart.locpos, fixedPart.mats) = (id - 199, 50, new Vector3(0, y, 0), new Material[0]);
            }
            GameScene.Item(208).gameObject.AddComponent<GaechItem>();
            VendingMachine machine = null;
            pc = new ComputerJobTests.Pc(psuWatt: 500, setup: _ =>
            {
                machine = MoneyJobTests.Vending(new Vector3(-3, 0, 0));
                var stand = machine.gameObject.AddComponent<BoxCollider>();
                (stand.center, stand.size) = (new Vector3(0, 0.3f, 0), new Vector3(1, 0.6f, 0.6f));
                foreach (var r in machine.GetComponentsInChildren<MeshRenderer>()) r.sharedMaterial = new Material(Shader.Find("vending"));
            });
            scene = ClubJobTests.Furnish(pc.scene);
            scene.player.transform.position = spawns[2];
            phone = PhoneScene.Build(scene);
            pc.block.transform.position = spawns[1] + new Vector3(0, 0.6f, 1.2f);
            var ground = new GameObject("ground").AddComponent<BoxCollider>();
            (ground.center, ground.size) = (new Vector3(0, -0.05f, 0), new Vector3(100, 0.1f, 100));

            var go = new GameObject("education");
            go.SetActive(false);
            go.transform.SetParent(scene.canvas.transform, false);
            var ed = go.AddComponent<Education>();
            var panel = Child(go.transform, "hint", Vector3.zero, Vector3.one);
            Set(ed, "texter", hint = Child(panel, "text", Vector3.zero, Vector3.one).gameObject.AddComponent<Text>());
            Set(ed, "img", key = Child(panel, "key", Vector3.zero, Vector3.one).gameObject.AddComponent<Image>());
            marker = Child(go.transform, "target", Vector3.zero, Vector3.one).gameObject;
            Set(ed, "targetShower", marker.AddComponent<Image>());
            var names = new[] { ("tableEduc", "SetTable"), ("pcEduc", "SetPC"), ("ibayEduc", "SetIbay"), ("vendingEduc", "SetVending") };
            for (int i = 0; i < 4; i++)
            {
                stages[i] = System.Activator.CreateInstance(typeof(Education).GetNestedType(names[i].Item2, System.Reflection.BindingFlags.NonPublic), true);
                Set(stages[i], "spawn", Child(null, names[i].Item2, spawns[i], Vector3.one));
                Set(ed, names[i].Item1, stages[i]);
            }
            var fields = new[] { "table", "monitor", "pc", "keyboard", "mouse", "seat" };
            for (int i = 0; i < fields.Length; i++)
            {
                var part = scene.loader.CreateItem(310 + (i == 5 ? 6 : i));
                part.transform.position = new Vector3(-1.5f + 0.5f * i, 0.1f, 0.5f);
                Fill(stages[0], fields[i], part);
            }
            // The case's parts laid before it (the RAM, CPU and GPU in the order their steps come),
            // each pointed at in its slot; the cooler and screwdriver beside them, the cover on it.
            var parts = new[] { (typeof(Ram), "ram", "ramPlace"), (typeof(Cpu), "processor", "cpuPlace"), (typeof(Gpu), "videoCard", "gpuPlace"),
                (typeof(MotherBoard), "motherBoard", "motherboardPlace"), (typeof(PowerBlock), "powerBlock", "powerblockPlace"), (typeof(Hdd), "hdd", "hddPlace") };
            for (int i = 0; i < parts.Length; i++)
            {
                var (type, field, place) = parts[i];
                var part = pc.Part(type);
                part.transform.position = spawns[1] + new Vector3(-0.9f + 0.3f * i, 0, 1);
                Fill(stages[1], field, part);
                Fill(stages[1], place, pc.block.transform.Find("slot" + System.Array.IndexOf(ComputerJobTests.Pc.Parts, type)));
            }
            Set(stages[1], "coolerPlace", Child(pc.block.transform, "cooler", new Vector3(0, -0.3f, 0), Vector3.one));
            foreach (var (field, id) in new[] { ("cooler", 207), ("vertka", 208), ("cap", 206) })
            {
                var item = scene.loader.CreateItem(id);
                item.transform.position = spawns[1] + new Vector3(0.9f + 0.3f * (id - 207), 0, 1);
                Fill(stages[1], field, item);
            }
            var ibay = phone.ibay.window;
            var ram = scene.loader.CreateItem(452);
            ram.transform.position = spawns[2] + new Vector3(0, 0.5f, 3);
            foreach (var (field, obj) in new (string, Component)[] { ("ibayWindow", ibay), ("processor", ram), ("phCam", phone.cam), ("cameraApp", phone.phone.icos[0].ico),
                ("ibayApp", phone.phone.icos[2].ico), ("sellsPage", ibay.Find("pageSells")), ("camPage", phone.camPage), ("photoButton", phone.camPage.button) })
                Fill(stages[2], field, obj);
            // The machine's shelf has a board to put products on; the product lies in the room.
            var shelf = machine.transform.Find("shelf").gameObject.AddComponent<BoxCollider>();
            (shelf.center, shelf.size) = (new Vector3(0, -0.2f, 0), new Vector3(0.5f, 0.05f, 0.5f));
            var product = scene.loader.CreateItem(1);
            product.transform.position = new Vector3(-1, 0.1f, 1);
            foreach (var (field, obj) in new (string, Component)[] { ("clubMachine", machine), ("door", machine.GetComponentInChildren<DynamicDoor>()), ("product", product) })
                Fill(stages[3], field, obj);
            go.SetActive(true);
            EngineLoop.Step();
            Stage<TechnicItem>(1, "cap").AttachItem(pc.block.GetComponent<TechnicItem>());
        }
    }

    // Sets a scene reference: the object itself, or its component of the field's type.
    static void Fill(object target, string field, Component from)
    {
        var f = Field(target, field);
        f.SetValue(target, f.FieldType == typeof(GameObject) ? from.gameObject : from.GetComponent(f.FieldType));
    }


    // A 10 x 10 floor of unit quads (two triangles each) around the origin, scaled, with its path finder.
    static PathFinder Floor(float scale = 1)
    {
        var verts = new System.Collections.Generic.List<Vector3>();
        var tris = new System.Collections.Generic.List<int>();
        for (int x = -5; x < 5; x++)
            for (int z = -5; z < 5; z++)
            {
                int n = verts.Count;
                verts.AddRange(new[] { new Vector3(x, 0, z), new Vector3(x, 0, z + 1), new Vector3(x + 1, 0, z + 1), new Vector3(x + 1, 0, z) });
                tris.AddRange(new[] { n, n + 1, n + 2, n, n + 2, n + 3 });
            }
        var go = new GameObject("floor");
        go.SetActive(false);
        go.transform.localScale = Vector3.one * scale;
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = verts.ToArray(), triangles = tris.ToArray() };
        go.AddComponent<MeshRenderer>();
        var finder = go.AddComponent<PathFinder>();
        go.SetActive(true);
        return finder;
    }

    // The points from start to end (by default (-3, 0, 0) and (3, 0, 0)), or null when no path is found.
    static Vector3[] FindPath(PathFinder finder, Vector3? start = null, Vector3? end = null)
    {
        Vector3[] path = null;
        bool done = false;
        finder.GoTo(start ?? new Vector3(-3, 0, 0), end ?? new Vector3(3, 0, 0), finder, (id, found, points, last) => { path = points; done = true; }, out _);
        Assert.True(EngineLoop.RunUntil(() => done, 5, 0.02f));
        return path;
    }

    // A leg 0.55 above the ground under the body: the leg joint with its knee, the foot's touch point.
    static RobotMuscle.LegData Leg(Transform body, float x)
    {
        var leg = Child(body, "leg", new Vector3(x, 0, 0), Vector3.one);
        Child(leg, "knee", new Vector3(0, -0.3f, 0.1f), Vector3.one);
        return new RobotMuscle.LegData(Child(body, "foot", new Vector3(x, -0.45f, 0), Vector3.one), leg, Vector3.down);
    }

    class Near : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        readonly float d;
        public Near(float d) => this.d = d;
        public bool Equals(Vector3 a, Vector3 b) => (a - b).magnitude <= d;
        public int GetHashCode(Vector3 v) => 0;
    }
}
