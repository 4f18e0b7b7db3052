using System;
using System.IO;
using System.Linq;
using System.Text;
using Club.Saves;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The car in the game scene: its doors and salon, the starter, driving, lights, the
// dashboard, cargo, saving; the trailer and the lift jack; the wheels' ground contact.
public class CarJobTests : TestBase
{
    [Fact]
    public void ThePlayerEntersByAnOpenDoorTakesTheSeatAndLeavesByADoor()
    {
        var car = Car.Build();
        var scene = Scene();
        var pl = scene.player;
        Teleport(pl, new Vector3(-2.2f, 1, 0));
        pl.transform.rotation = Quaternion.Euler(0, 90, 0);
        EngineLoop.Press(KeyCode.W);
        EngineLoop.Run(0.3f);
        EngineLoop.Release(KeyCode.W);
        EngineLoop.Run(0.3f);
        Assert.False(pl.busier.IsBusy(ItemBusy.Salon));
        scene.LookAt(car.door);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.5f);
        Assert.False(car.door.actuallyClosed);
        EngineLoop.Press(KeyCode.W);
        EngineLoop.Run(0.2f);
        EngineLoop.Release(KeyCode.W);
        Assert.True(pl.busier.IsBusy(ItemBusy.Salon));
        Assert.Equal(car.salon.transform, pl.transform.parent);
        EngineLoop.Run(0.5f);
        GameScene.Tap(Controls.EnterCar);
        EngineLoop.Run(0.2f);
        Assert.True(car.salon.saddled && pl.busier.IsBusy(ItemBusy.Driving));
        GameScene.Tap(Controls.EnterCar);
        EngineLoop.Run(0.2f);
        Assert.False(car.salon.saddled || pl.busier.IsBusy(ItemBusy.Driving));
        EngineLoop.Press(KeyCode.A);
        Assert.True(EngineLoop.RunUntil(() => !pl.busier.IsBusy(ItemBusy.Salon), 2));
        Assert.Null(pl.transform.parent);
        Assert.Equal(car.salon.left.exitPoint.position + Vector3.up, pl.transform.position);
        GameScene.AssertNoErrors();
    }

    // Cranking lasts (wear-rounded eighths of charge missing + 2) starter-clip lengths: 3 s at half
    // wear; letting go of the key starts the count again.
    [Fact]
    public void TheStarterCranksForATimeSetByTheBatteryThenStartsAndStopsTheEngine()
    {
        var car = Car.Build();
        Seat(car);
        car.battery.GetComponent<TechnicItem>().SetWearTearExtern(0.5f);
        EngineLoop.Press(Controls.Interact);
        EngineLoop.Run(2f);
        EngineLoop.Release(Controls.Interact);
        EngineLoop.Step();
        EngineLoop.Press(Controls.Interact);
        EngineLoop.Run(2.9f);
        Assert.False(car.ctl.isWorking);
        EngineLoop.Run(0.2f);
        EngineLoop.Release(Controls.Interact);
        Assert.True(car.ctl.isWorking);
        Assert.True(car.ctl.engineShake.enabled);
        GameScene.Tap(Controls.Interact);
        Assert.False(car.ctl.isWorking);
        GameScene.AssertNoErrors();
    }

    [Fact]
    public void WithoutABatteryTheStarterTellsSo()
    {
        var car = Car.Build(battery: false);
        var scene = Seat(car);
        Assert.False(Crank(car, 5));
        Assert.False(car.ctl.isWorking);
        Assert.Equal(Language.ReadSentence(8808), scene.errors.GetComponent<Text>().text);
        GameScene.AssertNoErrors();
    }

    [Fact]
    public void AWeakBatteryOrAnEmptyTankNeverStartsTheEngine()
    {
        var car = Car.Build();
        Seat(car);
        car.battery.GetComponent<TechnicItem>().SetWearTearExtern(0.15f);
        Assert.True(Crank(car, 20));
        Assert.False(car.ctl.isWorking);
        car.battery.GetComponent<TechnicItem>().SetWearTearExtern(1);
        car.ctl.fuel.Use(40);
        Assert.True(Crank(car, 20));
        Assert.False(car.ctl.isWorking);
        GameScene.AssertNoErrors();
    }

    // Throttle drives the rear wheels and the gearbox shifts up by itself; the steering wheel turns
    // the front wheels, the inner one more (Ackermann); the brake slows the car. Fuel, oil and
    // coolant are used, and the engine warms up.
    [Fact]
    public void DrivingSteersShiftsUpBrakesAndUsesFuelOilAndCoolant()
    {
        var car = Car.Build();
        Seat(car);
        Crank(car, 1.5f);
        var c = car.ctl;
        var rb = c.GetComponent<Rigidbody>();
        float fuel = c.fuel.currentLitres, oil = c.motorOil.currentLitres, tosol = c.tosol.currentLitres;
        EngineLoop.SetAxis("SteeringWheel", 1);
        EngineLoop.Press(KeyCode.W);
        EngineLoop.Run(6);
        EngineLoop.Release(KeyCode.W);
        Assert.InRange(rb.velocity.z, 15, 25);
        Assert.Equal(1, c.currentGear);
        Assert.InRange(c.front[0].steerAngle, 20, c.front[1].steerAngle - 5);
        Assert.Equal(c.front[1].steerAngle, c.front[1].transform.localEulerAngles.y, 2);
        Assert.Equal(240, c.steeringWheel.localEulerAngles.z, 1);
        Assert.True(c.fuel.currentLitres < fuel && c.motorOil.currentLitres < oil && c.tosol.currentLitres < tosol);
        Assert.InRange(c.RelativeTemperature, 0.05f, 0.5f);
        EngineLoop.SetAxis("SteeringWheel", 0);
        float speed = rb.velocity.magnitude;
        EngineLoop.Run(1);
        Assert.Equal(speed, rb.velocity.magnitude, 0);
        EngineLoop.Press(KeyCode.Space);
        EngineLoop.Run(1);
        Assert.InRange(rb.velocity.magnitude, 1, speed - 5);
        GameScene.AssertNoErrors();
    }

    // Without coolant the engine overheats under load and cuts out past 97 %.
    [Fact]
    public void ADryRadiatorOverheatsTheEngineUntilItCutsOut()
    {
        var car = Car.Build();
        Seat(car);
        Crank(car, 1.5f);
        car.ctl.tosol.Use(10);
        EngineLoop.Press(KeyCode.W);
        Assert.True(EngineLoop.RunUntil(() => !car.ctl.isWorking, 120, 0.1f));
        Assert.InRange(car.ctl.RelativeTemperature, 0.97f, 0.99f);
        Assert.True(car.ctl.RelativeFuel > 0.1f);
        GameScene.AssertNoErrors();
    }

    // The dashboard's light switch turns the headlights on and off; they go out, and stay out,
    // once the battery is flat.
    [Fact]
    public void TheLightSwitchNeedsACharge()
    {
        var car = Car.Build();
        var scene = Scene();
        scene.player.EnterCar(car.salon, car.salon.left);
        EngineLoop.Run(0.5f);
        scene.LookAt(car.lights);
        var hd = car.ctl.lefthd;
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.2f);
        Assert.True(car.ctl.LightState() && hd.light.enabled && hd.volume.gameObject.activeSelf);
        Assert.Equal(2, hd.light.intensity);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(0.2f);
        Assert.False(car.ctl.LightState() || hd.light.enabled || hd.volume.gameObject.activeSelf);
        GameScene.Tap(Controls.Interact);
        car.battery.Use(0.98f);
        EngineLoop.Run(0.2f);
        Assert.False(car.ctl.LightState() || hd.light.enabled);
        GameScene.Tap(Controls.Interact);
        Assert.False(car.ctl.LightState());
        GameScene.AssertNoErrors();
    }

    // The needles turn from 359 degrees by the relative speed, fuel, oil and temperature while the
    // engine runs and fall back when it stops; the clock hand goes twice round per day.
    [Fact]
    public void TheDashboardNeedlesFollowTheCar()
    {
        var car = Car.Build();
        var scene = Seat(car);
        Crank(car, 1.5f);
        EngineLoop.Run(4);
        var (c, d) = (car.ctl, car.dash);
        Assert.Equal(359 - c.RelativeFuel * 100, d.fuelarrow.localEulerAngles.z, 0);
        Assert.Equal(259, d.oilarrow.localEulerAngles.z, 0);
        Assert.Equal(359, d.speedarrow.localEulerAngles.z, 0);
        Assert.Equal(Mathf.Repeat(-scene.day.relativeTime * 720, 360), d.timearrow.localEulerAngles.z, 0);
        GameScene.Tap(Controls.Interact);
        EngineLoop.Run(2);
        Assert.Equal(359, d.oilarrow.localEulerAngles.z, 0);
        GameScene.AssertNoErrors();
    }

    // Items in the trunk are parented to the car while it is driven, and let go once taken out.
    [Fact]
    public void CargoInTheTrunkRidesAlong()
    {
        GameScene.Item(1);
        var car = Car.Build();
        var scene = Seat(car);
        var item = scene.loader.CreateItem(1);
        item.transform.position = car.trunk.transform.position;
        EngineLoop.Run(0.5f);
        Assert.Null(item.transform.parent);
        Crank(car, 1.5f);
        EngineLoop.Run(0.5f);
        Assert.Equal(car.ctl.transform, item.transform.parent);
        item.transform.position += Vector3.up * 3;
        EngineLoop.Run(1);
        Assert.Null(item.transform.parent);
        GameScene.AssertNoErrors();
    }

    // The fuel, oil and coolant levels are saved with the game and loaded back; a load leaves at
    // least 2 litres of fuel.
    [Fact]
    public void TheLevelsAreSavedAndLoaded()
    {
        using var folder = new GameScene.Folder();
        SceneData.SetTransferData(150, new SceneSaveData { name = "club" });
        var c = Car.Build().ctl;
        var scene = GameScene.Build();
        c.fuel.Use(9);
        c.motorOil.Use(3);
        c.tosol.Use(1);
        scene.saves.Save();
        var file = File.ReadAllBytes(Path.Combine(folder.root, "Saves", "club.sav"));
        int head = BitConverter.ToInt32(file, 0);
        EngineLoop.Reset();
        SceneData.SetTransferData(150, new SceneSaveData { name = "club", data = Encoding.UTF8.GetString(file, 4 + head, file.Length - 4 - head) });
        c = Car.Build().ctl;
        GameScene.Build();
        Assert.Equal(new[] { 2f, 7, 9 }, new[] { c.fuel, c.motorOil, c.tosol }.Select(f => f.currentLitres));
        GameScene.AssertNoErrors();
    }

    // Each wheel casts down for the ground: touching it, the spring is compressed and the
    // wheel pushes the car up; lifted, it hangs at full travel and reports no contact.
    [Fact]
    public void TheWheelsReportGroundContact()
    {
        var car = Car.Build();
        GameScene.Build();
        var rb = car.ctl.GetComponent<Rigidbody>();
        EngineLoop.Run(0.2f);
        Assert.All(car.wheels, w => Assert.Equal(1, w.grounded));
        Assert.All(car.wheels, w => Assert.Equal(-0.2f, w.origWheel.localPosition.y, 4));
        Assert.True(rb.velocity.y > 0);
        car.ctl.transform.position += Vector3.up;
        float vy = rb.velocity.y;
        EngineLoop.Run(0.2f);
        Assert.All(car.wheels, w => Assert.Equal(0, w.grounded));
        Assert.All(car.wheels, w => Assert.Equal(-0.5f, w.origWheel.localPosition.y, 4));
        Assert.Equal(vy, rb.velocity.y);
        GameScene.AssertNoErrors();
    }

    // The jack under the car's jack point: a click raises it a step (of three, 0 to 2) and pushes
    // the car up, harder the higher it stands; a right click lowers it, and at the bottom it no
    // longer pushes.
    [Fact]
    public void TheLiftJackRaisesAndLowersTheCarInThreeSteps()
    {
        var steps = new[] { 0.2f, 0.4f, 0.6f }.Select(h => Scenery.Box("step", new Vector3(0.2f, h, 0.2f), Vector3.zero).GetComponent<MeshFilter>().sharedMesh).ToArray();
        var prefab = GameScene.Item(2);
        prefab.castDistance = 4;
        var jack = prefab.gameObject.AddComponent<LiftJack>();
        typeof(LiftJack).GetField("meshStates", Private).SetValue(jack, steps);
        typeof(LiftJack).GetField("liftSounds", Private).SetValue(jack, new[] { new AudioClip(), new AudioClip() });
        var car = Car.Build();
        var scene = Scene();
        jack = scene.loader.CreateItem(2).GetComponent<LiftJack>();
        jack.transform.position = new Vector3(-0.45f, 0.1f, 0.8f);
        Teleport(scene.player, new Vector3(-3.45f, 1, 0.8f));
        scene.LookAt(jack);
        var rb = car.ctl.GetComponent<Rigidbody>();
        EngineLoop.Run(0.2f);
        var filter = jack.GetComponent<MeshFilter>();
        float Push(float seconds) { float v = rb.velocity.y; EngineLoop.Run(seconds); return (rb.velocity.y - v) / seconds; }
        float rest = Push(0.2f);
        GameScene.Tap(Controls.MouseHit);
        Assert.Equal(steps[1], filter.sharedMesh);
        float low = Push(0.2f) - rest;
        GameScene.Tap(Controls.MouseHit);
        GameScene.Tap(Controls.MouseHit);
        Assert.Equal(steps[2], filter.sharedMesh);
        float high = Push(0.2f) - rest;
        Assert.InRange(low, 4, 5);
        Assert.InRange(high, 10, 11);
        GameScene.Tap(Controls.MouseRight);
        GameScene.Tap(Controls.MouseRight);
        GameScene.Tap(Controls.MouseRight);
        Assert.Equal(steps[0], filter.sharedMesh);
        Assert.Equal(rest, Push(0.2f), 3);
        GameScene.AssertNoErrors();
    }

    // Holding the mouse on the trailer's hitch drags it by a pivot ahead of the player's eyes; the
    // hitch brought (the stand-in does not pull bodies by joints) within reach of the car's tow
    // ball hooks the trailer on, and a click on the hitch lets it go.
    [Fact]
    public void TheTrailerHitchesToTheCarAndIsReleased()
    {
        var car = Car.Build();
        var trailer = Trailer(new Vector3(0, 0.5f, -6.5f));
        var scene = Scene();
        var hitch = trailer.GetComponentInChildren<TrailerManager>();
        Teleport(scene.player, new Vector3(-1.5f, 1, -3.9f));
        scene.LookAt(hitch);
        EngineLoop.Press(Controls.MouseHit);
        EngineLoop.Run(0.2f);
        var drag = trailer.GetComponent<ConfigurableJoint>();
        Assert.Equal("handpivot", drag.connectedBody.name);
        Assert.NotEqual(hitch.transform.position, drag.connectedBody.position);
        Assert.False(trailer.attached);
        trailer.transform.position += new Vector3(0, 0, 1.35f);
        scene.LookAt(hitch);
        EngineLoop.Run(0.2f);
        EngineLoop.Release(Controls.MouseHit);
        Assert.True(trailer.attached);
        var joint = trailer.GetComponent<ConfigurableJoint>();
        Assert.Equal(car.ctl.GetComponent<Rigidbody>(), joint.connectedBody);
        Assert.Equal(car.towball.position, hitch.transform.position);
        scene.LookAt(hitch);
        EngineLoop.Step();
        GameScene.Tap(Controls.MouseHit);
        EngineLoop.Step();
        Assert.False(trailer.attached);
        Assert.Null(trailer.GetComponent<ConfigurableJoint>());
        GameScene.AssertNoErrors();
    }

    // The floating-origin demo: its start hides the cursor, shows the avatar from behind and spawns
    // the jaloppy (parked) and the physics building's cubes; then the keys move the world (the
    // NavRoot) the other way while the avatar stays put, and the mouse turns the avatar. V switches to
    // the jaloppy and shows it, lowers the world by one, takes the jaloppy's camera distance and locks
    // the view to turning, and the keys steer the jaloppy. The viewpoints put the world so the chosen place is around the player.
    [Fact]
    public void TheFloatingOriginDemoMovesTheWorldAroundThePlayer()
    {
        SimState.state = SimState.SETTLE;
        var nav = Tagged("world", null, "NavRoot");
        var building = Tagged("building", nav, "PhysicsBuilding");
        building.transform.localPosition = new Vector3(20, 0, 40);
        Tagged("sphere", nav, "AboveBlackSphere").transform.localPosition = new Vector3(-30, 4, 10);
        var group = Tagged("vehicles", null, "PlayerVehichleGroup");
        var capsule = Tagged("capsule", Tagged("avatar", group, "Untagged"), "playerCapsule");
        capsule.AddComponent<Rigidbody>();
        var cam1 = Tagged("cam", capsule, "CFOMainCam");
        var cam3 = Tagged("cam3", capsule, "CFO3PCam");
        EngineLoop.RegisterResource("BounceyCube", new GameObject("cube", typeof(Rigidbody), typeof(BoxCollider)));
        var jj = new GameObject("jaloppy");
        var body = Tagged("body", jj, "Untagged");
        body.AddComponent<Rigidbody>();
        foreach (var w in new[] { "frontLeftW", "frontRightW", "backLeftW", "backRightW" }) Tagged(w, Tagged("axle", body, "Untagged"), w);
        EngineLoop.RegisterResource("JauntyJaloppy", jj);
        Add<CFODemo>();
        EngineLoop.Step();
        Assert.True(!Cursor.visible && Cursor.lockState == CursorLockMode.Locked);
        Assert.True(cam3.activeSelf && !cam1.activeSelf);
        Assert.Equal(new Vector3(0, 0, -3.5f), cam3.transform.localPosition);
        var car = group.transform.GetChild(1).gameObject;
        Assert.False(car.activeSelf);
        Assert.Equal(4000, building.GetComponentsInChildren<Rigidbody>().Length);
        Assert.True(building.activeSelf && capsule.GetComponent<Rigidbody>().useGravity);
        EngineLoop.Run(0.1f);
        EngineLoop.Press(KeyCode.W);
        EngineLoop.Run(1, 0.1f);
        EngineLoop.Release(KeyCode.W);
        Near(new Vector3(0, 0, -3), nav.transform.position);
        Near(Vector3.zero, capsule.transform.position);
        EngineLoop.SetAxis("Mouse X", 90);
        EngineLoop.Step();
        Assert.Equal(90, capsule.transform.eulerAngles.y, 3);
        GameScene.Tap(KeyCode.V);
        Assert.True(car.activeSelf);
        Near(new Vector3(0, -1, -3), nav.transform.position);
        Assert.Equal(new Vector3(0, 0.5f, -5.5f), cam3.transform.localPosition);
        Assert.Equal(SimState.SimStateMachine.PROCESS_IO_H_LOCK, SimState.state);
        EngineLoop.Press(KeyCode.D);
        EngineLoop.Run(0.5f);
        EngineLoop.Release(KeyCode.D);
        Assert.InRange(car.transform.GetChild(0).localEulerAngles.y, 10, 30);
        var loc = DemoElements.localAreas.Next();
        DemoElements.localAreas.ReverseMoveTo(loc);
        Near(new Vector3(0, -6.5f, 50), nav.transform.position);
        Assert.Equal(180, capsule.transform.localEulerAngles.y, 3);
        GameScene.AssertNoErrors();
    }

    static void Near(Vector3 expected, Vector3 actual) => Assert.True((expected - actual).magnitude < 1e-3f, expected + " != " + actual);

    static GameObject Tagged(string name, GameObject parent, string tag)
    {
        var go = new GameObject(name) { tag = tag };
        if (parent != null) go.transform.SetParent(parent.transform, false);
        return go;
    }

    const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

    // A two-wheeled trailer with its cargo box and, 2.6 ahead, the hitch handle.
    static TrailerBehaviour Trailer(Vector3 pos)
    {
        var root = new GameObject("trailer", typeof(Rigidbody), typeof(AudioSource));
        root.SetActive(false);
        root.transform.position = pos;
        var t = root.AddComponent<TrailerBehaviour>();
        (t.centerOfMass, t.anchor) = (Add<Transform>("center", root.transform), new Vector3(0, 0, 2.6f));
        var box = Add<BoxCollider>("box", root.transform);
        (box.size, box.isTrigger) = (new Vector3(1.4f, 0.6f, 2), true);
        t.checkBox = new TransportBox { collid = box };
        foreach (int x in new[] { -1, 1 })
        {
            var w = Add<TrailerWheel>("wheel" + x, root.transform);
            w.transform.localPosition = new Vector3(0.8f * x, 0, 0);
            (w.restLength, w.springTravel, w.springStiffness, w.wheelRadius) = (0.3f, 0.2f, 1, 0.3f);
            w.origWheel = Add<Transform>("mesh", w.transform);
        }
        var hitch = Add<TrailerManager>("hitch", root.transform);
        hitch.transform.localPosition = t.anchor;
        hitch.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
        root.SetActive(true);
        return t;
    }

    // Holds the key on the starter; true when it is still cranking at the end.
    static bool Crank(Car car, float seconds)
    {
        EngineLoop.Press(Controls.Interact);
        EngineLoop.Run(seconds, 0.1f);
        bool cranking = car.starter.GetComponent<AudioSource>().clip == car.starter.FlushProcess;
        EngineLoop.Release(Controls.Interact);
        EngineLoop.Step();
        return cranking;
    }

    // The game scene with the car, its driver in the seat looking ahead (at the starter).
    static GameScene Seat(Car car)
    {
        var scene = Scene();
        scene.player.EnterCar(car.salon, car.salon.left);
        EngineLoop.Run(0.5f);
        GameScene.Tap(Controls.EnterCar);
        EngineLoop.Run(0.6f);
        Assert.True(car.salon.saddled);
        return scene;
    }


    // The game scene, the player's body out of the way of its own look ray (layer 2, Ignore
    // Raycast, which the look and wheel rays leave out).
    static GameScene Scene()
    {
        var scene = GameScene.Build();
        scene.player.gameObject.layer = 2;
        return scene;
    }

    static void Teleport(Player pl, Vector3 pos)
    {
        pl.controller.enabled = false;
        pl.transform.position = pos;
        pl.controller.enabled = true;
    }

    // A car as the scene holds it, standing on the ground with its nose to +z: two side entrances
    // (the left door opens, the right one stays shut), the seat, the starter ahead of the driver's
    // eyes, four raycast wheels (soft springs and strong gears, as nothing is simulated), the
    // fluids, a battery, the lights, the dashboard and the trunk.
    class Car
    {
        public ScrCarController ctl;
        public CarSalon salon;
        public CarStarter starter;
        public Door door;
        public CarBattery battery;
        public CarDashboard dash;
        public ScrWheel[] wheels;
        public BoxCollider trunk;
        public Button lights;
        public Transform towball;

        public static Car Build(bool battery = true)
        {
            var ground = Add<BoxCollider>("ground");
            ground.transform.position = new Vector3(0, -0.5f, 0);
            ground.size = new Vector3(60, 1, 60);
            var c = new Car();
            var root = new GameObject("car");
            root.SetActive(false);
            root.transform.position = new Vector3(0, 0.5f, 0);
            root.AddComponent<Rigidbody>().mass = 1000;
            var ctl = c.ctl = root.AddComponent<ScrCarController>();
            Tech(root.transform, 7, -1);
            ctl.engineShake = root.AddComponent<Animator>();
            c.salon = root.AddComponent<CarSalon>();
            c.salon.inout = c.salon.inCurve = c.salon.outCurve = AnimationCurve.Linear(0, 0, 1, 1);
            c.salon.enterSeat = Part<Transform>("seat", root.transform, new Vector3(-0.4f, 0.6f, 0));
            c.door = Door(root.transform, -1, true);
            c.salon.left = Entrance(root.transform, -1, c.door);
            c.salon.right = Entrance(root.transform, 1, Door(root.transform, 1, false));
            c.starter = Part<CarStarter>("starter", root.transform, new Vector3(-0.4f, 2.2f, 0.8f));
            c.starter.gameObject.AddComponent<AudioSource>();
            c.starter.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            c.starter.FlushProcess = new AudioClip { length = 0.5f };
            c.wheels = new[] { -1, 1 }.SelectMany(z => new[] { -1, 1 }.Select(x => Wheel(root.transform, x, z))).ToArray();
            ctl.front = c.wheels.Where(w => w.transform.localPosition.z > 0).ToArray();
            ctl.rear = ctl.torqued = c.wheels.Except(ctl.front).ToArray();
            ctl.front[0].wheelFrontLeft = ctl.front[1].wheelFrontRight = true;
            ctl.wheelBase = 2.6f;
            ctl.rearTrack = 1.6f;
            ctl.turnRadius = 5;
            ctl.gearForce = Enumerable.Repeat(20000f, 6).ToArray();
            ctl.engineRoar = AnimationCurve.Linear(0, 1, 1, 1);
            ctl.brakeCurve = AnimationCurve.Linear(0, 40000, 1, 40000);
            ctl.fuel = Fluid(root.transform, "fuel", 40);
            ctl.motorOil = Fluid(root.transform, "oil", 10);
            ctl.tosol = Fluid(root.transform, "tosol", 10);
            if (battery) c.battery = Tech(Part<Transform>("battery", root.transform, new Vector3(0, 0.6f, 1.6f)), 0, 7).gameObject.AddComponent<CarBattery>();
            ctl.exhaustParticle = Part<ParticleSystem>("exhaust", root.transform, Vector3.zero);
            ctl.motorSmoke = Part<ParticleSystem>("smoke", root.transform, Vector3.zero);
            var sounds = typeof(ScrCarController).GetFields().Where(f => f.FieldType == typeof(AudioSource));
            foreach (var f in sounds) f.SetValue(ctl, Part<AudioSource>(f.Name, root.transform, Vector3.zero));
            ctl.knocks = new AudioClip[0];
            ctl.backviews = new Camera[0];
            ctl.lefthd = Headlight(root.transform, -1);
            ctl.righthd = Headlight(root.transform, 1);
            var glass = Part<MeshRenderer>("headlights", root.transform, Vector3.zero);
            glass.sharedMaterials = new[] { new Material(Shader.Find("lamp")), new Material(Shader.Find("glow")) };
            ctl.emitters = new[] { glass };
            ctl.steeringWheel = Part<Transform>("steeringWheel", root.transform, new Vector3(-0.4f, 1.6f, 0.5f));
            c.trunk = Part<BoxCollider>("trunk", root.transform, new Vector3(0, 0.8f, -1.8f));
            c.trunk.size = new Vector3(1.4f, 0.8f, 0.8f);
            c.trunk.isTrigger = true;
            ctl.trBoxes = new[] { new TransportBox { collid = c.trunk } };
            c.dash = root.AddComponent<CarDashboard>();
            var arrows = new[] { "speed", "fuel", "oil", "time", "temp" }.Select(n => Part<Transform>(n, root.transform, Vector3.zero)).ToArray();
            (c.dash.speedarrow, c.dash.fuelarrow, c.dash.oilarrow, c.dash.timearrow, c.dash.temparrow) = (arrows[0], arrows[1], arrows[2], arrows[3], arrows[4]);
            c.lights = Part<Button>("lightSwitch", root.transform, new Vector3(-0.2f, 1.2f, 0.6f));
            c.lights.gameObject.AddComponent<AudioSource>();
            c.lights.gameObject.AddComponent<BoxCollider>().size = Vector3.one * 0.1f;
            (c.lights.target, c.lights.stateMethod, c.lights.OnPress) = (ctl, nameof(ctl.LightState), new UnityEngine.Events.UnityEvent());
            c.lights.OnPress.AddListener(() => ctl.Light());
            var ball = Part<TrailerAttachable>("towball", root.transform, new Vector3(0, 0, -2.4f));
            ball.gameObject.AddComponent<SphereCollider>().radius = 0.05f;
            (ball.attachPivot, ball.rootRb, c.towball) = (ball.transform, root.GetComponent<Rigidbody>(), ball.transform);
            var lift = Part<BoxCollider>("jackPoint", root.transform, new Vector3(-0.45f, -0.2f, 0.8f));
            (lift.size, lift.gameObject.layer) = (new Vector3(0.2f, 0.1f, 0.2f), CachedLayers.jackArea);
            root.SetActive(true);
            return c;
        }

        static T Part<T>(string name, Transform parent, Vector3 pos) where T : Component
        {
            var t = Add<T>(name, parent);
            t.transform.localPosition = pos;
            return t;
        }

        static TechnicItem Tech(Transform t, int code, int parentcode)
        {
            var tech = t.gameObject.AddComponent<TechnicItem>();
            (tech.notitem, tech.code, tech.parentcode, tech.mats) = (true, code, parentcode, new Material[0]);
            return tech;
        }

        static Door Door(Transform car, int side, bool opens)
        {
            var door = Part<Door>(side < 0 ? "leftDoor" : "rightDoor", car, new Vector3(side, 1, 0));
            door.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.05f, 1, 1);
            (door.openrt, door.rotateAxis, door.closeauto, door.animCurve) = (new Vector3(0, opens ? -80 : 0, 0), Vector3.up, false, AnimationCurve.Linear(0, 0, 1, 1));
            (door.onopen, door.onclose) = (new UnityEngine.Events.UnityEvent(), new UnityEngine.Events.UnityEvent());
            return door;
        }

        static CarEntrance Entrance(Transform car, int side, Door door)
        {
            var e = Part<CarEntrance>(side < 0 ? "left" : "right", car, new Vector3(0.9f * side, 0, 0));
            (e.door, e.enterVector, e.center, e.radius) = (door, new Vector3(-side, 0, 0), new Vector3(0, 1.5f, 0), 1);
            e.exitPoint = Part<Transform>("exit", e.transform, new Vector3(0.9f * side, -0.5f, 0));
            return e;
        }

        static ScrWheel Wheel(Transform car, int x, int z)
        {
            var w = Part<ScrWheel>("wheel" + x + z, car, new Vector3(0.8f * x, 0, 1.3f * z));
            (w.restLength, w.springTravel, w.springStiffness, w.wheelRadius) = (0.3f, 0.2f, 1, 0.3f);
            w.origWheel = Part<Transform>("mesh", w.transform, Vector3.zero);
            return w;
        }

        static Fillable Fluid(Transform car, string name, float max)
        {
            var f = Part<Fillable>(name, car, Vector3.zero);
            f.maxCapacity = max;
            return f;
        }

        static ScrCarController.CarLightning Headlight(Transform car, int side) => new ScrCarController.CarLightning
        {
            light = Part<Light>("headlight" + side, car, new Vector3(0.6f * side, 0.5f, 2)),
            volume = Part<VolumeLightInstance>("cone" + side, car, new Vector3(0.6f * side, 0.5f, 2.5f)),
            maxIntensity = 2
        };
    }
}
