using System.IO;
using Club.Saves;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game scene's session: GlobalLoader.Start's Steam check, the autosave it registers, leaving the game.
public class SessionTests : TestBase
{
    // The menu's (host/'s scene 1) "Steam is not running" notice.
    static GameObject SteamNotice() => GameObject.Find("Canvas").transform.Find("initialized").gameObject;

    [Fact]
    public void WithoutSteamTheGameSceneEndsItsSessionAndLoadsTheMenu()
    {
        Scenes.Register();
        var scene = GameScene.Build(steam: false);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.True(scene.loader == null && scene.player == null);
        EngineLoop.Run(0.1f);
        Assert.True(SteamNotice().activeSelf);
        GameScene.AssertNoErrors();
    }

    [Fact]
    public void WithSteamTheSessionStaysAndAutosavesEveryTenMinutes()
    {
        using var folder = new GameScene.Folder();
        SceneData.SetTransferData(150, new SceneSaveData { name = "club" });
        var scene = GameScene.Build();
        var saveField = scene.canvas.transform.Find("saveField").gameObject;
        Assert.True(EngineLoop.RunUntil(() => saveField.activeSelf, 620, 0.1f));
        Assert.InRange(Time.time, 585, 601);
        Assert.True(scene.loader != null);
        string file = Path.Combine(folder.root, "Saves", "club.sav");
        Assert.False(File.Exists(file));
        EngineLoop.Run(2.1f, 0.1f);
        Assert.False(saveField.activeSelf);
        Assert.True(File.Exists(file));
        GameScene.AssertNoErrors();
    }

    // The exit button ends the session through OnExit, whose Finalize methods clear the static state:
    // the cursor holders left by the phone are gone when the next game starts.
    [Fact]
    public void LeavingTheGameClearsTheCursorHoldersForTheNextGame()
    {
        Scenes.Register();
        var scene = GameScene.Build();
        GameScene.Tap(KeyCode.Alpha1);
        GameScene.Tap(KeyCode.Escape);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        GameScene.Click(scene.exitMenu.GetChild(0).gameObject);
        EngineLoop.Run(0.1f);
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        Assert.False(SteamNotice().activeSelf);
        GameScene.Build();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        GameScene.AssertNoErrors();
    }
}
