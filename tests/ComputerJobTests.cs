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

        public Pc(int psuWatt)
        {
            for (int i = 0; i < Parts.Length; i++) Prefab(i, psuWatt);
            scene = GameScene.Build();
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
