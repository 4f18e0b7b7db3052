using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The player in the game scene: walking and looking, the interact ray, carrying items,
// needs, doors, day and night, the pause menu and the quick menu, driven by keys and frames.
public class PlayerJobTests : TestBase
{
    [Fact]
    public void TheInteractRayShowsThePromptAndTakesTheItemInFront()
    {
        GameScene.Item(1);
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        var item = Ahead(scene, scene.loader.CreateItem(1), 1.5f);
        EngineLoop.Run(0.5f);
        var row = scene.descriptor.descr_pivot.GetChild(0).GetChild(0);
        Assert.True(row.gameObject.activeSelf);
        Assert.Equal(Language.ReadSentence(8790, true), row.GetComponent<Text>().text);
        Assert.Equal(scene.descriptor.GetIco(Controls.Interact), row.GetChild(0).GetComponent<Image>().sprite);
        // A take cut short by the item's being switched off leaves it free to be taken again.
        GameScene.Tap(Controls.Interact);
        item.gameObject.SetActive(false);
        item.gameObject.SetActive(true);
        EngineLoop.Run(0.5f);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.6f);
        Assert.Equal(item, scene.player.GetCurrentItem());
        Assert.Equal(scene.player.itemholder, item.transform.parent);
        GameScene.AssertNoErrors();
    }

    // The interact ray leaves out layer 17, the player's own, so looking steeply down it passes
    // the player's controller and reaches an item low in front of its feet.
    [Fact]
    public void AnItemAtThePlayersFeetIsTaken()
    {
        GameScene.Item(1);
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        EngineLoop.Run(0.5f);
        var item = scene.loader.CreateItem(1);
        item.transform.position = scene.player.transform.position + new Vector3(0, -0.5f, 0.3f);
        scene.LookAt(item);
        EngineLoop.Run(0.5f);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.6f);
        Assert.Equal(item, scene.player.GetCurrentItem());
    }

    [Fact]
    public void WalkingRunningJumpingAndLookingMoveAndTurnThePlayer()
    {
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        var p = scene.player.transform;
        EngineLoop.Press(KeyCode.W);
        EngineLoop.Run(1);
        Assert.InRange(p.position.z, 2.9f, 3.1f);
        Assert.InRange(scene.stats.kilometres, 0.0029f, 0.0031f);
        Assert.Equal(true, scene.player.walkAnim.parameters[Animator.StringToHash("walk")]);
        EngineLoop.Press(Controls.Run);
        float z = p.position.z;
        EngineLoop.Run(1);
        Assert.InRange(p.position.z - z, 5.9f, 6.15f);
        EngineLoop.Release(Controls.Run);
        EngineLoop.Release(KeyCode.W);
        float y = p.position.y;
        GameScene.Tap(Controls.Jump);
        EngineLoop.Run(0.2f);
        Assert.True(p.position.y > y + 0.1f);
        EngineLoop.Run(1);
        Assert.Equal(y, p.position.y, 3);
        EngineLoop.SetAxis("Mouse X", 1);
        EngineLoop.Step();
        Assert.Equal(800 * Controls.sensitivity / 60, p.eulerAngles.y, 3);
        GameScene.AssertNoErrors();
    }

    // The camera pitch stops at 75° up and 85° down however far the mouse goes.
    [Fact]
    public void ThePitchIsClampedToSeventyFiveUpAndEightyFiveDown()
    {
        var scene = GameScene.Build();
        foreach (var (mouse, pitch) in new[] { (1000f, -75f), (-1000f, 85f) })
        {
            EngineLoop.SetAxis("Mouse Y", mouse);
            EngineLoop.Step();
            Assert.Equal(pitch, Utils.eulerRotation(scene.player.campivot.localRotation).x, 2);
        }
    }

    // Taken items stack in the hand; Q throws the current one (45° up, 3 m/s whatever its mass), F
    // shows where it would go and a click puts it there on the 5 cm grid.
    [Fact]
    public void ItemsAreTakenThrownAndPutOnTheGrid()
    {
        Prefab(1);
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        var a = Take(scene, scene.loader.CreateItem(1));
        var b = Take(scene, scene.loader.CreateItem(1));
        Assert.Equal(b, scene.player.GetCurrentItem());
        b.GetComponent<Rigidbody>().mass = 7;
        GameScene.Tap(Controls.Throw);
        Assert.Null(b.transform.parent);
        Assert.Equal(3 * Mathf.Sin(Mathf.PI / 4), b.GetComponent<Rigidbody>().velocity.y, 3);
        Assert.Equal(3 * Mathf.Sin(Mathf.PI / 4), b.GetComponent<Rigidbody>().velocity.z, 3);
        EngineLoop.Run(0.5f);
        Assert.Equal(a, scene.player.GetCurrentItem());
        scene.LookAt(Table(new Vector3(0.33f, 0, 1.2f)));
        var cam = scene.player.cam.transform;
        var hit = cam.position + cam.forward * ((cam.position.y - 0.5f) / -cam.forward.y);
        GameScene.Tap(Controls.PutMode);
        EngineLoop.Step();
        GameScene.Tap(Controls.MouseHit);
        EngineLoop.Run(0.5f);
        Assert.Null(a.transform.parent);
        Assert.Null(scene.player.GetCurrentItem());
        var pos = a.transform.position;
        Assert.Equal(new Vector3(Mathf.Round(hit.x * 20) / 20, 0.5f + a.yUp, Mathf.Round(hit.z * 20) / 20), pos);
        GameScene.AssertNoErrors();
    }

    // Five items fill the hand; a basket taken up carries the items inside it up to 0.027 m³ each.
    [Fact]
    public void TheHandHoldsFiveItemsAndABasketOnlySmallOnes()
    {
        Prefab(1);
        Prefab(2, 0.4f);
        Prefab(3, 0.2f, true);
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        for (int i = 0; i < 5; i++) Take(scene, scene.loader.CreateItem(1));
        var sixth = Take(scene, scene.loader.CreateItem(1));
        Assert.Null(sixth.transform.parent);
        Assert.Equal(5, scene.player.itemholder.childCount);
        for (int i = 0; i < 5; i++) GameScene.Tap(Controls.Throw);
        var basket = scene.loader.CreateItem(3);
        basket.transform.localScale = Vector3.one * 3;
        var small = scene.loader.CreateItem(1);
        var big = scene.loader.CreateItem(2);
        small.transform.position = big.transform.position = basket.transform.position = new Vector3(0, 0, 1.5f);
        scene.LookAt(basket);
        EngineLoop.Step();
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.6f);
        Assert.Equal(basket, scene.player.GetCurrentItem());
        Assert.Equal(basket.transform, small.transform.parent);
        Assert.Null(big.transform.parent);
        GameScene.AssertNoErrors();
    }

    // A held part fitted into its slot leaves the hand (WithdrawItem) and the item held under it
    // comes up into the hand.
    [Fact]
    public void FittingTheHeldPartBringsUpTheNextItem()
    {
        Floor(SurfaceType.Wood);
        var pc = new ComputerJobTests.Pc(psuWatt: 500);
        var board = pc.Part<MotherBoard>();
        pc.Hold(board);
        pc.Hold(pc.Part<PowerBlock>());
        Assert.False(board.gameObject.activeSelf);
        pc.scene.LookAt(pc.Slot<PowerBlock>());
        EngineLoop.Step();
        pc.Fit();
        EngineLoop.Run(0.5f);
        Assert.Equal(board.GetComponent<Item>(), pc.scene.player.GetCurrentItem());
        Assert.True(board.gameObject.activeSelf);
        Assert.Equal(1, pc.scene.player.itemholder.childCount);
        GameScene.AssertNoErrors();
    }

    // Food in the hand is eaten with the left button and used up; a book is read with it; holding
    // P relieves the toilet need (missing the toilet spoils the mood).
    [Fact]
    public void EatingReadingAndPeeingChangeTheNeeds()
    {
        Food(4, 1, 0.3f);
        Book(5, 7);
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        scene.stats.SetValNT(1, 0.5f);
        var food = Take(scene, scene.loader.CreateItem(4));
        GameScene.Tap(Controls.MouseHit);
        EngineLoop.Run(3);
        Assert.True(food == null);
        Assert.Equal(0.8f, scene.stats.hungry, 2);
        Assert.Equal(0.3f, scene.stats.eated, 3);
        Take(scene, scene.loader.CreateItem(5));
        GameScene.Tap(Controls.MouseHit);
        EngineLoop.Run(2.2f);
        Assert.Equal(scene.stats.eruditionPerRead, scene.stats.erudition);
        Assert.Contains(scene.errors.GetComponent<Text>().text, Phrases(281));
        scene.stats.SetValNT(3, 0.2f);
        EngineLoop.Press(Controls.Piss);
        EngineLoop.Run(4.2f);
        Assert.True(scene.stats.toilet > 0.95f);
        Assert.Equal(0.6f, scene.stats.smile, 1);
        GameScene.AssertNoErrors();
    }

    // A second reading of a book on the same day is refused with sentence 278; the next day the
    // book reads again.
    [Fact]
    public void ABookIsReadOnceADay()
    {
        Book(5, 7);
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        Take(scene, scene.loader.CreateItem(5));
        var text = scene.errors.GetComponent<Text>();
        Read(281);
        Read(278);
        Assert.Equal(scene.stats.eruditionPerRead, scene.stats.erudition);
        Time.fixedDeltaTime = 0.2f;
        EngineLoop.RunUntil(() => scene.day.GetDay() == 1, 1700, 1);
        Read(281);
        Assert.Equal(2 * scene.stats.eruditionPerRead, scene.stats.erudition);
        GameScene.AssertNoErrors();

        void Read(int sentence)
        {
            EngineLoop.Run(2.5f);
            GameScene.Tap(Controls.MouseHit);
            EngineLoop.Run(2.2f);
            Assert.Contains(text.text, Phrases(sentence));
        }
    }

    // Escape pauses the game behind the exit menu: time stops, the cursor is free and the blur fades
    // in on unscaled time; Escape again resumes and fades it out.
    [Fact]
    public void EscapePausesBehindABlurAndResumes()
    {
        var scene = GameScene.Build();
        GameScene.Tap(KeyCode.Escape);
        Assert.True(scene.exitMenu.gameObject.activeSelf);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        EngineLoop.Step(0.1f);
        Assert.Equal(0.5f, GaussianBlur.intensity, 2);
        EngineLoop.Step(0.1f);
        Assert.Equal(1, GaussianBlur.intensity);
        GameScene.Tap(KeyCode.Escape);
        Assert.False(scene.exitMenu.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        EngineLoop.Run(0.25f);
        Assert.Equal(0, GaussianBlur.intensity);
        GameScene.AssertNoErrors();
    }

    // With the settings open from the pause menu, Escape closes the settings first and only the
    // next one the menu.
    [Fact]
    public void EscapeClosesTheSettingsBeforeThePauseMenu()
    {
        var scene = GameScene.Build();
        GameScene.Tap(KeyCode.Escape);
        var settings = scene.exitMenu.GetComponentInChildren<GameSettings>(true).gameObject;
        GameScene.Click(scene.exitMenu.GetChild(1).gameObject);
        Assert.True(settings.activeSelf);
        GameScene.Tap(KeyCode.Escape);
        Assert.False(settings.activeSelf);
        Assert.True(scene.exitMenu.gameObject.activeSelf && scene.exitMenu.GetChild(0).gameObject.activeSelf);
        Assert.Equal(0, Time.timeScale);
        GameScene.Tap(KeyCode.Escape);
        Assert.False(scene.exitMenu.gameObject.activeSelf);
        Assert.Equal(1, Time.timeScale);
        GameScene.AssertNoErrors();
    }

    // Interact opens and closes a door, pushes a jointed door open and shut (its hinge swapped for a
    // fixed joint when shut), and presses a button that toggles its target.
    [Fact]
    public void InteractOpensDoorsAndPressesButtons()
    {
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        var door = Door(scene);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.4f);
        Assert.False(door.isclosed);
        Assert.Equal(90, door.transform.localEulerAngles.y, 1);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.4f);
        Assert.True(door.isclosed && door.actuallyClosed);
        Object.DestroyImmediate(door.gameObject);

        var dynamicDoor = JointDoor(scene);
        var rb = dynamicDoor.GetComponent<Rigidbody>();
        EngineLoop.Step();
        Assert.NotNull(rb.GetComponent<FixedJoint>());
        GameScene.Tap(Controls.Interact);
        Assert.True(dynamicDoor.opened);
        Assert.True(rb.GetComponent<FixedJoint>() == null && rb.velocity.z > 0);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Step();
        Assert.False(dynamicDoor.opened);
        Assert.True(rb.GetComponent<HingeJoint>() == null && rb.GetComponent<FixedJoint>() != null);
        Object.DestroyImmediate(dynamicDoor.gameObject);

        var lamp = Add<Light>("lamp");
        LampButton(scene, lamp);
        EngineLoop.Step();
        GameScene.Tap(Controls.Interact);
        Assert.False(lamp.enabled);
        GameScene.Tap(Controls.Interact);
        Assert.True(lamp.enabled);
        GameScene.AssertNoErrors();
    }

    // An opened door closes itself 2.5 s after it finished opening, and not before.
    [Fact]
    public void ADoorClosesItselfAfterTwoAndAHalfSeconds()
    {
        Floor(SurfaceType.Wood);
        var scene = GameScene.Build();
        var door = Door(scene);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(2.8f);
        Assert.False(door.isclosed);
        EngineLoop.Run(0.5f);
        Assert.True(door.isclosed && door.actuallyClosed);
        GameScene.AssertNoErrors();
    }

    // Keys 1, 2 and 3 bring up the phone (the player stops), the wallet and the card with their
    // money; the same key again puts it away. Paused, the keys do nothing.
    [Fact]
    public void TheQuickMenuShowsThePhoneTheWalletAndTheCard()
    {
        var scene = GameScene.Build();
        var lm = scene.leftMenu;
        GameScene.Tap(KeyCode.Alpha1);
        EngineLoop.Run(0.5f);
        Assert.Equal("Phone", lm.text.text);
        Assert.True(lm.lefth_t.GetChild(0).gameObject.activeSelf);
        Assert.True(scene.player.busier.IsBusy(ItemBusy.Phone));
        GameScene.Tap(KeyCode.Alpha2);
        EngineLoop.Run(1);
        Assert.Equal("400$", lm.text.text);
        Assert.False(scene.player.busier.IsBusy(ItemBusy.Phone));
        Assert.True(!lm.lefth_t.GetChild(0).gameObject.activeSelf && lm.lefth_t.GetChild(1).gameObject.activeSelf);
        GameScene.Tap(KeyCode.Alpha3);
        EngineLoop.Run(1);
        Assert.Equal("0$", lm.text.text);
        GameScene.Tap(KeyCode.Alpha3);
        EngineLoop.Run(1);
        Assert.Equal(0, lm.leftholder.fillAmount);
        Assert.False(lm.lefth_t.GetChild(2).gameObject.activeSelf);
        GameScene.Tap(KeyCode.Escape);
        GameScene.Tap(KeyCode.Alpha1);
        EngineLoop.Run(0.5f);
        Assert.False(lm.lefth_t.GetChild(0).gameObject.activeSelf);
        GameScene.AssertNoErrors();
    }

    // A day lasts 2100 s: night comes at 1050 s (the moon lights, the street lights go on), the
    // next day starts at 06:00 with the date moved on, DayNightChange and IDay.DayUpdate telling it.
    [Fact]
    public void DayAndNightTakeTurnsEvery2100Seconds()
    {
        var scene = GameScene.Build();
        var changes = new System.Collections.Generic.List<bool>();
        scene.day.DayNightChange += changes.Add;
        var days = new Days();
        scene.day.RegisterSelf(days);
        var lights = Add<StreetLightManager>("streetlights");
        lights.arrange = false;
        lights.pivot = Scenery.Box("lamp", Vector3.one, Vector3.zero).transform;
        lights.emitMats = new[] { new Material(Shader.Find("Standard")) };
        string date = scene.day.sData.sData;
        Time.fixedDeltaTime = 0.2f;
        EngineLoop.RunUntil(() => scene.day.relativeTime > 0.5f, 600, 1);
        EngineLoop.Run(0.1f);
        Assert.Equal(new[] { true, false }, changes);
        Assert.True(scene.day.moonlight.enabled && !scene.day.dirlight.enabled);
        Assert.True(lights.gameObject.activeSelf);
        Assert.True(EngineLoop.RunUntil(() => scene.day.GetDay() == 1, 1100, 1));
        Assert.Equal("06:00", scene.day.sTime.sTime);
        Assert.NotEqual(date, scene.day.sData.sData);
        Assert.Equal(new[] { 1 }, days.updates);
        EngineLoop.Run(1);
        Assert.Equal(new[] { true, false, true }, changes);
        Assert.False(lights.gameObject.activeSelf);
        GameScene.AssertNoErrors();
    }

    // Holding Tab brings up the stats dialog with the needs and totals as they stand, its gear
    // turning; letting go puts it away.
    [Fact]
    public void HoldingTabShowsTheStatsDialog()
    {
        StatsDialog d = null;
        var scene = GameScene.Build(setup: s => d = StatsPanel(s.shower.transform));
        scene.stats.SetValNT(1, 0.25f);
        scene.stats.eated = 12.34f;
        EngineLoop.Press(Controls.Stats);
        EngineLoop.Run(0.5f);
        Assert.True(d.gameObject.activeSelf);
        Assert.Equal(0.25f, d.hunger.progress, 3);
        Assert.Equal(0.625f, d.strength.progress, 3);
        Assert.Equal(Language.ReadSentence(118) + ":\n12.3 " + Language.ReadSentence(119), d.eated.text);
        float gear = d.pulseimages[0].localEulerAngles.z;
        EngineLoop.Run(0.2f);
        Assert.NotEqual(gear, d.pulseimages[0].localEulerAngles.z, 1);
        EngineLoop.Release(Controls.Stats);
        EngineLoop.Run(0.5f);
        Assert.False(d.gameObject.activeSelf);
        GameScene.AssertNoErrors();
    }

    // Each footstep sounds the surface underneath: wood, then metal, then stone where the ground
    // has no surface of its own.
    [Fact]
    public void FootstepsSoundTheSurfaceUnderneath()
    {
        Strip(SurfaceType.Wood, -5, 5);
        Strip(SurfaceType.Metall, 5, 12);
        Object.DestroyImmediate(Strip(SurfaceType.Grass, 12, 32));
        var scene = GameScene.Build();
        var l = scene.loader;
        l.wood = new[] { Resources.Load<AudioClip>("wood") };
        l.metall = new[] { Resources.Load<AudioClip>("metall") };
        l.stone = new[] { Resources.Load<AudioClip>("stone") };
        EngineLoop.Press(KeyCode.W);
        foreach (var (time, clip) in new[] { (1f, l.wood), (2f, l.metall), (2f, l.stone) })
        {
            EngineLoop.Run(time);
            Assert.Equal(clip[0], scene.player.source.oneShot);
        }
        GameScene.AssertNoErrors();

        static Surface Strip(SurfaceType type, float from, float to)
        {
            var floor = Floor(type);
            floor.transform.position = new Vector3(0, -1.5f, (from + to) / 2);
            floor.transform.localScale = new Vector3(1, 1, (to - from) / 40);
            return floor;
        }
    }

    // The ambience loops the day's sound; walking into a zone crossfades to the zone's loop within
    // its fade time and plays its random sounds; back outside at night the night's loop fades in
    // over 10 s.
    [Fact]
    public void AmbienceFollowsTheZoneAndTheTimeOfDay()
    {
        var scene = GameScene.Build();
        var (amb, day, night, zone) = Ambience(new Vector3(0, 0, 10));
        var sources = amb.GetComponents<AudioSource>();
        Assert.Equal(day.clip.clip, sources[1].clip);
        scene.player.transform.position = new Vector3(0, 0, 10);
        EngineLoop.Run(1.5f);
        Assert.Equal(zone.clip.clip, sources[1].clip);
        Assert.Equal((zone.clip.volume, 0f), (sources[1].volume, sources[0].volume));
        Assert.Equal(zone.randomClips[0].clip, amb.randomPlayer.oneShot);
        scene.player.transform.position = Vector3.zero;
        EngineLoop.Run(1.5f);
        Assert.Equal(day.clip.clip, sources[1].clip);
        scene.day.SetNight();
        EngineLoop.Run(5);
        Assert.Equal(night.clip.clip, sources[1].clip);
        Assert.InRange(sources[1].volume, 0.4f * night.clip.volume, 0.6f * night.clip.volume);
        EngineLoop.Run(6);
        Assert.Equal(night.clip.volume, sources[1].volume);
        GameScene.AssertNoErrors();
    }

    class Days : IDay
    {
        public readonly System.Collections.Generic.List<int> updates = new System.Collections.Generic.List<int>();
        public void DayUpdate(int day) => updates.Add(day);
    }

    // The phrases a sentence code may show (ReadSentence picks one of them).
    static System.Collections.Generic.List<string> Phrases(int code) =>
        ((System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<string>>)typeof(Language)
            .GetField("words", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null))[code];


    // The frame time the player's real clock (TrueTime) reads: 60 frames a second, as EngineLoop steps.
    // The clock is static: the tests after these find it as it was.
    public PlayerJobTests() => TrueTime.deltaTime = 1f / 60;

    public override void Dispose()
    {
        base.Dispose();
        TrueTime.deltaTime = 0;
    }

    // The stats dialog as a DataShower panel (hidden until shown): its need bars, totals and the
    // three pulsing icons.
    static StatsDialog StatsPanel(Transform shower)
    {
        var go = new GameObject("stats", typeof(RectTransform));
        go.SetActive(false);
        go.transform.SetParent(shower, false);
        var d = go.AddComponent<StatsDialog>();
        d.pulseimages = new[] { "gear", "pulse", "icon" }.Select(n => Add<Image>(n, go.transform).transform).ToArray();
        foreach (var f in new[] { "antistress", "strength", "thirst", "hunger", "smile", "urina" }) Set(d, f, Add<ProgressBar>(f, go.transform));
        foreach (var f in new[] { "weight", "kilometres", "drinked", "eated" }) Set(d, f, Add<Text>(f, go.transform));
        return d;
    }

    // The ambience with its day and night loops and a 4 m zone with its own loop and a random sound
    // every second, each loop fading in 1 s.
    static (AmbienceSound, AmbienceSound.AmbienceObject day, AmbienceSound.AmbienceObject night, AmbienceSound.AmbienceObject zone) Ambience(Vector3 zoneAt)
    {
        var go = new GameObject("ambience");
        go.SetActive(false);
        Add<AudioSource>("random", go.transform);
        var amb = go.AddComponent<AmbienceSound>();
        var (day, night, zone) = (Loop("day", 0.5f, null), Loop("night", 0.3f, null), Loop("zone", 0.8f, "zoneRandom"));
        Set(amb, "dayobj", day);
        Set(amb, "nightobj", night);
        var volume = Add<AmbienceVolume>("zone", go.transform);
        volume.transform.position = zoneAt;
        volume.size = Vector3.one * 4;
        volume.obj = zone;
        Set(volume, "condition", "");
        go.SetActive(true);
        return (amb, day, night, zone);

        static AmbienceSound.AmbienceObject Loop(string name, float volume, string random) => new AmbienceSound.AmbienceObject
        {
            clip = new AmbienceSound.AudioClip { clip = Resources.Load<AudioClip>(name), volume = volume, fadeTime = 1 },
            randomClips = new[] { new AmbienceSound.AudioClip { clip = random == null ? null : Resources.Load<AudioClip>(random), randomTime = random == null ? 100 : 1 } },
        };
    }

    // Ground under the player's feet (the controller's bottom is 1 m below its position).
    static Surface Floor(SurfaceType type)
    {
        var floor = Scenery.Box("floor", new Vector3(40, 1, 40), new Vector3(0, -1.5f, 0));
        floor.gameObject.AddComponent<BoxCollider>().size = new Vector3(40, 1, 40);
        var s = floor.gameObject.AddComponent<Surface>();
        s.surface = type;
        return s;
    }


    // An item prefab with a material, as the put preview copies its texture.
    // A basket holds what lies inside its mesh.
    static Item Prefab(int id, float size = 0.2f, bool basket = false)
    {
        var item = GameScene.Item(id);
        item.GetComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard"));
        var mesh = item.GetComponent<MeshFilter>().sharedMesh;
        mesh.vertices = mesh.vertices.Select(v => v * (size / 0.2f)).ToArray();
        mesh.RecalculateBounds();
        item.GetComponent<BoxCollider>().size = Vector3.one * size;
        if (basket)
        {
            var b = item.gameObject.AddComponent<Basket>();
            b.rend = item.GetComponent<MeshRenderer>();
            b.rootT = item.transform;
        }
        return item;
    }

    // A 1 m box with its top at 0.5 m.
    static MeshRenderer Table(Vector3 position)
    {
        var table = Scenery.Box("table", Vector3.one, position);
        table.gameObject.AddComponent<BoxCollider>();
        return table;
    }

    // Food that replenishes need index by val.
    static Eatable Food(int id, int index, float val)
    {
        var food = Prefab(id).gameObject.AddComponent<Eatable>();
        food.stat = new[] { new Eatable.Stat { index = index, val = val } };
        return food;
    }

    // A book whose reading animation lasts 2 s.
    static BookRead Book(int id, int name)
    {
        var book = Prefab(id).gameObject.AddComponent<BookRead>();
        book.clip = new AnimationClip { length = 2 };
        book.bookName = name;
        return book;
    }

    // A door 1.2 m ahead that swings 90° in 0.35 s.
    static Door Door(GameScene scene)
    {
        var door = Ahead(scene, Scenery.Box("door", new Vector3(1, 2, 0.1f), Vector3.zero).gameObject.AddComponent<Door>(), 1.2f);
        door.gameObject.AddComponent<BoxCollider>();
        door.openrt = new Vector3(0, 90, 0);
        door.rotateAxis = Vector3.up;
        door.animCurve = AnimationCurve.Linear(0, 0, 1, 1);
        door.onopen = new UnityEngine.Events.UnityEvent();
        door.onclose = new UnityEngine.Events.UnityEvent();
        EngineLoop.Step();
        return door;
    }

    // A door on a hinge joint with its rigidbody, 1.2 m ahead.
    static DynamicDoor JointDoor(GameScene scene)
    {
        var door = Ahead(scene, Scenery.Box("door", new Vector3(1, 2, 0.1f), Vector3.zero).gameObject.AddComponent<DynamicDoor>(), 1.2f);
        door.gameObject.AddComponent<BoxCollider>();
        var rb = door.gameObject.AddComponent<Rigidbody>();
        door.gameObject.AddComponent<HingeJoint>();
        door.onOpen = new UnityEngine.Events.UnityEvent();
        door.onClose = new UnityEngine.Events.UnityEvent();
        typeof(DynamicDoor).GetField("rb", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
            .SetValue(door, rb);
        return door;
    }

    // A button 1.2 m ahead whose press toggles the lamp, the state it shows.
    static Button LampButton(GameScene scene, Light lamp)
    {
        var button = Ahead(scene, Scenery.Box("button", Vector3.one * 0.1f, Vector3.zero).gameObject.AddComponent<Button>(), 1.2f);
        button.gameObject.AddComponent<BoxCollider>();
        button.gameObject.AddComponent<AudioSource>();
        button.target = lamp;
        button.stateMethod = "get_enabled";
        button.OnPress = new UnityEngine.Events.UnityEvent();
        button.OnPress.AddListener(() => lamp.enabled = !lamp.enabled);
        return button;
    }

    // Looks at the item 1.5 m ahead and takes it into the hand.
    static Item Take(GameScene scene, Item item)
    {
        Ahead(scene, item, 1.5f);
        EngineLoop.Step();
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.6f);
        return item;
    }

    // Puts the object on the camera's line of sight, dist metres ahead.
    static T Ahead<T>(GameScene scene, T obj, float dist) where T : Component
    {
        var cam = scene.player.cam.transform;
        obj.transform.position = cam.position + cam.forward * dist;
        return obj;
    }
}
