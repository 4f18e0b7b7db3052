using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The player in the game scene (issue 11): walking and looking, the interact ray, carrying items,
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
        Tap(Controls.Interact);
        EngineLoop.Run(0.6f);
        Assert.Equal(item, scene.player.GetCurrentItem());
        Assert.Equal(scene.player.itemholder, item.transform.parent);
        GameScene.AssertNoErrors();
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
        Tap(Controls.Jump);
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

    static void Tap(KeyCode key)
    {
        EngineLoop.Press(key);
        EngineLoop.Step();
        EngineLoop.Release(key);
    }

    // The frame time the player's real clock (TrueTime) reads: 60 frames a second, as EngineLoop steps.
    public PlayerJobTests() => TrueTime.deltaTime = 1f / 60;

    public override void Dispose()
    {
        base.Dispose();
        TrueTime.deltaTime = 0;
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

    // Puts the object on the camera's line of sight, dist metres ahead.
    static T Ahead<T>(GameScene scene, T obj, float dist) where T : Component
    {
        var cam = scene.player.cam.transform;
        obj.transform.position = cam.position + cam.forward * dist;
        return obj;
    }
}
