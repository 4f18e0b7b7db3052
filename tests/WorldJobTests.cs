using System.Linq;
using UnityEngine;
using Xunit;

// The world's own upkeep (issue 17): junk spawning, bins, ships and birds, LOD, fans; and the
// components no other file calls but that a scene can hold.
public class WorldJobTests : TestBase
{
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
        Add<ObjectLOD>();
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

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
}
