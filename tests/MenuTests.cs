/*
 * Drives the real splash and menu scenes through EngineLoop by clicking UI elements found by
 * hierarchy path. Each test then asserts page visibility, camera position, scene changes and the
 * SceneSaveData handed over in transfer slot 150. StartGame must run before any lookup, because
 * the menu objects exist only once build index 1 is active. Dispose restores the static settings,
 * language and phrase table that a test may have replaced.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Club.Saves;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// The main menu as the game starts it: host/'s scenes, the splash leading to the menu, in a game
// folder of the test's own (saves, settings.json and the lang/ tables).
public class MenuTests : TestBase
{
    /// <summary>
    /// Resolved once so that each instance can save and restore the private static table, which
    /// choosing a language replaces.
    /// </summary>
    static readonly FieldInfo words = typeof(Language).GetField("words", BindingFlags.NonPublic | BindingFlags.Static);
    readonly GameScene.Folder folder = new GameScene.Folder();
    /// <summary>
    /// Captured when the test class is constructed, before the test runs, so Dispose can put back
    /// the table the test found.
    /// </summary>
    readonly object table = words.GetValue(null);
    readonly LanguageType lang = Controls.lang;

    public MenuTests()
    {
        // The test's game folder starts without language tables, so the shipped ones are copied in
        // for the language page to load.
        Directory.CreateDirectory(Path.Combine(folder.root, "lang"));
        foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "lang")))
            File.Copy(f, Path.Combine(folder.root, "lang", Path.GetFileName(f)));
    }

    public override void Dispose()
    {
        // The base cleanup runs before the folder is deleted.
        base.Dispose();
        folder.Dispose();
        // The game's settings and table are static: the tests after these start from the built-in ones.
        GameSettings.LoadDefaultSettings();
        Controls.lang = lang;
        words.SetValue(null, table);
    }

    static void StartGame()
    {
        // Scene 0 is the splash. The assertion fails if the menu, build index 1, never becomes
        // active within RunUntil's limits, and the short run that follows lets the menu finish
        // starting before objects are looked up.
        Scenes.Register();
        SceneManager.LoadScene(0);
        Assert.True(EngineLoop.RunUntil(() => SceneManager.GetActiveScene().buildIndex == 1, 20, 0.1f));
        EngineLoop.Run(0.2f);
    }

    static T Get<T>(string path) => GameObject.Find(path).GetComponent<T>();
    /// <summary>
    /// Child 0 of menuRoot is not a button, so button i sits at child i + 1.
    /// </summary>
    static label Button(int i) => Get<Transform>("Canvas/menuRoot").GetChild(i + 1).GetComponent<label>();
    static string[] ButtonTexts() => Enumerable.Range(0, 6).Select(i => Button(i).GetComponentInChildren<Text>().text).ToArray();

    // A click as the EventSystem sends it: pointer down, up and click at the middle of the element.
    static void Click(Component c)
    {
        GameScene.Click(c.gameObject);
        // One step lets the click's handlers take effect before the caller asserts.
        EngineLoop.Step();
    }

    // A save file as SaveManager writes it: the descriptor's length, the descriptor, the game data.
    void WriteSave(string name, DateTime date, string data)
    {
        Directory.CreateDirectory(Path.Combine(folder.root, "Saves"));
        // The date is written with DateTime's default ToString, the same text the load page is
        // expected to show.
        var head = Encoding.UTF8.GetBytes("{\"date\":\"" + date + "\"}");
        // BitConverter writes the descriptor length as a 4-byte int ahead of the descriptor and
        // data bytes.
        File.WriteAllBytes(Path.Combine(folder.root, "Saves", name + ".sav"), BitConverter.GetBytes(head.Length).Concat(head).Concat(Encoding.UTF8.GetBytes(data)).ToArray());
    }

    [Fact]
    public void SplashLeadsToTheMenuWhosePagesOpenAndCloseByEscapeAndBack()
    {
        StartGame();
        Assert.Equal(new[] { "New game", "Load game", "Settings", "Creators", "Languages", "Quit" }, ButtonTexts());
        // Quit, button 5, is left out of the loop because it would end the game.
        Assert.True(GameObject.Find("Canvas/initialized").activeSelf);
        var monitor = SceneManager.GetActiveScene().GetRootGameObjects().Single(g => g.name == "monitorCanvas");
        var cam = Get<Camera>("Main Camera").transform;
        var pages = new[] { "createGame", "loadGame", "settings", "creators", "language" };
        for (int i = 0; i < pages.Length; i++)
        {
            Click(Button(i));
            EngineLoop.Run(1);
            Assert.Equal(pages[i], monitor.transform.Cast<Transform>().Single(t => t.gameObject.activeSelf).name);
            // An open page moves the camera to (0, 1, -2) within a second, and Escape moves it
            // back to (0, 1, -10).
            Assert.Equal(new Vector3(0, 1, -2), cam.position);
            // Press, a step and release make one key tap that the menu sees in a single frame.
            EngineLoop.Press(KeyCode.Escape);
            EngineLoop.Step();
            EngineLoop.Release(KeyCode.Escape);
            EngineLoop.Run(1);
            Assert.False(monitor.activeSelf);
            Assert.Equal(new Vector3(0, 1, -10), cam.position);
        }
        Click(Button(3));
        // The back label closes a page at once, with no wait needed.
        Click(Get<label>("monitorCanvas/creators/back"));
        Assert.False(monitor.activeSelf);
    }

    [Fact]
    public void CreateGameChecksTheNameAndHandsItToTheGameScene()
    {
        // An existing save named club makes that name taken.
        WriteSave("club", DateTime.Now, "{}");
        StartGame();
        Click(Button(0));
        var name = Get<InputField>("monitorCanvas/createGame/nameField");
        var create = Get<label>("monitorCanvas/createGame/create");
        name.text = "A";
        Click(create);
        // A one-letter name is refused, and the field is reset to the placeholder text.
        Assert.Equal("Name me", name.text);
        name.text = "club";
        Click(create);
        // A taken name shows sentence 7201 on the page's background text.
        Assert.Equal(Language.ReadSentence(7201), Get<Text>("monitorCanvas/createGame/background/text").text);
        Click(Get<Toggle>("monitorCanvas/createGame/training"));
        name.text = "bar";
        Click(create);
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
        // The chosen name reaches the game scene through transfer slot 150.
        Assert.Equal("bar", SceneData.GetTransferData<SceneSaveData>(150).name);

        // The menu is loaded directly, without the splash, so the training toggle starts in its
        // initial state.
        SceneManager.LoadScene(1);
        EngineLoop.Run(0.2f);
        Click(Button(0));
        Get<InputField>("monitorCanvas/createGame/nameField").text = "tutor";
        Click(Get<label>("monitorCanvas/createGame/create"));
        Assert.Equal("EducationScene", SceneManager.GetActiveScene().name);
        Assert.Equal("tutor", SceneData.GetTransferData<SceneSaveData>(150).name);
        // EducationScene holds no scene data, so starting it logs this line.
        Assert.Contains("Scene 'EducationScene' is empty: no scene data here", EngineLoop.log);
    }

    [Fact]
    public void LoadGameListsSavesNewestFirstDeletesAndLoads()
    {
        var older = new DateTime(2024, 1, 2, 10, 0, 0);
        var newer = new DateTime(2024, 3, 4, 10, 0, 0);
        WriteSave("old", older, "{\"money\":5}");
        WriteSave("new", newer, "{}");
        // A file that is not a save is left out of the list.
        File.WriteAllText(Path.Combine(folder.root, "Saves", "notes.txt"), "x");
        StartGame();
        Click(Button(1));
        var list = GameObject.Find("monitorCanvas/loadGame/list").transform;
        // Three children for two saves means child 0 is not a save row, and rows run newest first
        // from child 1.
        Assert.Equal(3, list.childCount);
        Assert.Equal("new", list.GetChild(1).Find("name").GetComponent<Text>().text);
        // A row's date reads sentence 7200, a line break, and then the date as WriteSave formatted
        // it.
        Assert.Equal(Language.ReadSentence(7200) + "\n" + older, list.GetChild(2).Find("date").GetComponent<Text>().text);

        Click(list.GetChild(1).Find("delete"));
        Assert.False(File.Exists(Path.Combine(folder.root, "Saves", "new.sav")));
        Assert.Equal(2, list.childCount);

        Click(list.GetChild(1).GetChild(0));
        var data = SceneData.GetTransferData<SceneSaveData>(150);
        // The transfer data carries the save's name and the raw game data that follows the
        // descriptor.
        Assert.Equal(("old", "{\"money\":5}"), (data.name, data.data));
        Assert.Equal("SampleScene", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void SettingsApplyAndAreWrittenOnQuitAndReadAtTheNextStart()
    {
        StartGame();
        Click(Button(2));
        var music = Get<Slider>("monitorCanvas/settings/music");
        var resolution = Get<Dropdown>("monitorCanvas/settings/resolution");
        Assert.Equal(Controls.music, music.value);
        // The default resolution is the 1920 x 1080 @ 60Hz option.
        Assert.Equal("1920 x 1080 @ 60Hz", resolution.options[resolution.value].text);
        music.value = 0.5f;
        resolution.value = 2;
        // Both changes apply as soon as the controls change, with no confirm button.
        Assert.Equal((0.5f, 1280), (Controls.music, Screen.width));

        Click(Button(5));
        Assert.True(EngineLoop.quitting);
        // Quitting writes settings.json into the game folder.
        Assert.True(File.Exists(Path.Combine(folder.root, "settings.json")));

        // Resetting the static settings and the engine loop imitates a fresh start, so the values
        // can only come back from settings.json.
        GameSettings.LoadDefaultSettings();
        EngineLoop.Reset();
        StartGame();
        Assert.Equal((0.5f, 1280), (Controls.music, Screen.width));
    }

    [Fact]
    public void ChoosingALanguageLoadsItsTable()
    {
        StartGame();
        Click(Button(4));
        var language = Get<Dropdown>("monitorCanvas/language/language");
        Assert.Equal(new[] { "English", "Russian", "Turkish" }, language.options.Select(o => o.text));
        // The options follow the enum's order, so the enum value serves as the dropdown index.
        language.value = (int)LanguageType.Turkish;
        Assert.Equal(LanguageType.Turkish, Controls.lang);
        // The caption shows the language's own name once its table is loaded.
        Assert.Equal("Türkçe", language.captionText.text);
        Assert.Equal(new[] { "Yeni oyun", "Oyun yükle", "Ayarlar", "Yapımcılar", "Diller", "Çıkış" }, ButtonTexts());
    }
}
