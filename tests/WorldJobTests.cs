using System.Linq;
using UnityEngine;
using Xunit;

// The world's own upkeep (issue 17): junk spawning, bins, ships and birds, LOD, fans; and the
// components no other file calls but that a scene can hold.
public class WorldJobTests : TestBase
{
    // The tutorial starts on its first stage (the desk) at that stage's spawn: the mebel-mode key
    // shown, no marker. The key moves it to taking the table: no key icon, the marker on the table
    // (pinned to the screen's edge while the table lies aside, hidden while it lies behind).
    [Fact]
    public void TutorialStartsWithTheDeskStageAndPointsAtTheTableOnceMebelModeIsOn()
    {
        GameScene.Item(7);
        var scene = GameScene.Build();
        var tut = Tutorial(scene, out var table);
        EngineLoop.Step();
        var img = (UnityEngine.UI.Image)Get(tut, "img");
        var marker = ((UnityEngine.UI.Image)Get(tut, "targetShower")).gameObject;
        Assert.Equal(new Vector3(0, 0, -3), scene.player.transform.position);
        Assert.True(img.enabled);
        Assert.Same(scene.descriptor.GetIco(Controls.MebelMode), img.sprite);
        Assert.False(marker.activeSelf);

        Key(Controls.MebelMode);
        EngineLoop.Step();
        Assert.False(img.enabled);
        Assert.True(marker.activeSelf);
        var view = scene.player.cam.WorldToViewportPoint(table.transform.position + Vector3.up * 0.3f);
        Assert.Equal(new Vector3(view.x * Screen.width, view.y * Screen.height, 0), marker.transform.position, new Near(20));
        table.transform.position = new Vector3(30, 0, 0);
        EngineLoop.Step();
        Assert.Equal(0.98f * Screen.width, marker.transform.position.x, 1);
        table.transform.position = new Vector3(0, 0, -10);
        EngineLoop.Step();
        Assert.False(marker.activeSelf);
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

    // H and N shift every root object 10 units along -x and back; while a non-floater has no ground
    // within 10 units below it, the keys do nothing, and for 2 s after.
    [Fact]
    public void TestFloatShiftsTheWorldByKeysUnlessSomethingHasNoGroundBelow()
    {
        Add<TESTFLOAT>().floater = true;
        var other = new GameObject("other").transform;
        Key(KeyCode.H);
        Assert.Equal(-10, other.position.x);
        Key(KeyCode.N);
        Assert.Equal(0, other.position.x);
        var faller = Add<TESTFLOAT>();
        EngineLoop.Step();
        Key(KeyCode.H);
        Assert.Equal(0, other.position.x);
        Object.Destroy(faller.gameObject);
        EngineLoop.Run(1.5f, 0.1f);
        Key(KeyCode.H);
        Assert.Equal(0, other.position.x);
        EngineLoop.Run(0.6f, 0.1f);
        Key(KeyCode.H);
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

    // The tutorial as the scene holds it: the hint panel with its text, the key icon and the target
    // marker on the canvas, and its four stages, each with its spawn point. The desk stage has its
    // table; the later stages are not reached here and hold only what their Init reads.
    static Education Tutorial(GameScene scene, out Transform table)
    {
        var go = new GameObject("education");
        go.SetActive(false);
        go.transform.SetParent(scene.canvas.transform, false);
        var tut = go.AddComponent<Education>();
        var panel = Child(go.transform, "hint", Vector3.zero, Vector3.one);
        Set(tut, "texter", Child(panel, "text", Vector3.zero, Vector3.one).gameObject.AddComponent<UnityEngine.UI.Text>());
        Set(tut, "img", Child(panel, "key", Vector3.zero, Vector3.one).gameObject.AddComponent<UnityEngine.UI.Image>());
        Set(tut, "targetShower", Child(go.transform, "target", Vector3.zero, Vector3.one).gameObject.AddComponent<UnityEngine.UI.Image>());
        table = scene.loader.CreateItem(7).transform;
        table.position = new Vector3(0, 0.5f, 0);
        var stages = new System.Collections.Generic.Dictionary<string, object>();
        foreach (var (field, type) in new[] { ("tableEduc", "SetTable"), ("pcEduc", "SetPC"), ("ibayEduc", "SetIbay"), ("vendingEduc", "SetVending") })
        {
            var stage = System.Activator.CreateInstance(typeof(Education).GetNestedType(type, System.Reflection.BindingFlags.NonPublic), true);
            Set(stage, "spawn", Child(null, type, new Vector3(0, 0, -3 - 10 * stages.Count), Vector3.one));
            Set(tut, field, stage);
            stages[type] = stage;
        }
        table.gameObject.SetActive(false);
        var desk = table.gameObject.AddComponent<ComputerTable>();
        Set(desk, "foodPositions_t", new Transform[0]);
        table.gameObject.SetActive(true);
        Set(stages["SetTable"], "table", desk);
        var machine = new GameObject("vending");
        machine.SetActive(false);
        Set(stages["SetVending"], "clubMachine", machine.AddComponent<VendingMachineClub>());
        go.SetActive(true);
        return tut;
    }

    static object Get(object target, string field) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);

    static void Key(KeyCode key)
    {
        EngineLoop.Press(key);
        EngineLoop.Step();
        EngineLoop.Release(key);
    }

    // A 10 x 10 floor of unit quads (two triangles each) around the origin, with its path finder.
    static PathFinder Floor()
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
        go.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = verts.ToArray(), triangles = tris.ToArray() };
        go.AddComponent<MeshRenderer>();
        var finder = go.AddComponent<PathFinder>();
        go.SetActive(true);
        return finder;
    }

    // The points from (-3, 0, 0) to (3, 0, 0), or null when no path is found.
    static Vector3[] FindPath(PathFinder finder)
    {
        Vector3[] path = null;
        bool done = false;
        finder.GoTo(new Vector3(-3, 0, 0), new Vector3(3, 0, 0), finder, (id, found, points, last) => { path = points; done = true; }, out _);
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

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
}
