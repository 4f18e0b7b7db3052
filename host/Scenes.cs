// The scene data of the first two scenes, which Unity would load from the build: scene 0, the splash
// (Preview), and scene 1, the main menu (MenuManager). Each builder makes only the objects and
// serialized fields its start class reads; art (sprites, sounds) is left blank.
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scenes
{
    /// <summary>
    /// Each index is paired with its name and the builder that makes its objects; index 0 is the
    /// scene Program loads at start.
    /// </summary>
    public static void Register()
    {
        EngineLoop.RegisterScene(0, "Preview", Splash);
        EngineLoop.RegisterScene(1, "Menu", Menu);
    }

    static void Splash()
    {
        // The CanvasGroup is added when the object is made, so Preview's canvGroup field can point
        // at a component on its own object.
        var go = new GameObject("Preview", typeof(CanvasGroup));
        Set(go.AddComponent<Preview>(), "canvGroup", go.GetComponent<CanvasGroup>());
    }

    static void Menu()
    {
        var cam = new GameObject("Main Camera").AddComponent<Camera>();
        // With the endpos of (0, 1, -2) given to MenuManager below, this puts the camera at the
        // same height, 8 units behind that point.
        cam.transform.position = new Vector3(0, 1, -10);
        new GameObject("EventSystem", typeof(EventSystem));
        var loader = new GameObject("Loader").AddComponent<Loader>();
        loader.loadingHeader = UI("loadingHeader", loader.transform);
        // The progress bar is a child of the header, so hiding the header on the next line hides
        // the bar too.
        loader.loadProgress = UI("progress", loader.loadingHeader.transform, typeof(Image)).GetComponent<Image>();
        loader.loadingHeader.SetActive(false);

        var canvas = Canvas("Canvas");
        var menuRoot = UI("menuRoot", canvas);
        var button = Button("button", menuRoot.transform);
        UI("text", button.transform, typeof(Text));
        // The button and its text child become buttonPref; being inactive, the template itself
        // stays off screen.
        button.SetActive(false);
        var initialized = UI("initialized", canvas, typeof(Text));
        initialized.GetComponent<Text>().text = "Steam is not running";

        var monitor = Canvas("monitorCanvas");
        var createGame = Page("createGame", monitor);
        UI("nameField", createGame, typeof(InputField));
        UI("text", UI("background", createGame).transform, typeof(Text));
        Button("create", createGame);
        UI("training", createGame, typeof(Toggle));

        // The nesting runs loadGame page, then list, then the save row; the row becomes loadPref
        // and is hidden further down like the other templates.
        var row = UI("save", UI("list", Page("loadGame", monitor)).transform);
        // Each of the four event fields gets its own new UnityEvent, so none of them is left null.
        Set(UI("open", row.transform, typeof(RawImage)).AddComponent<Rawlabel>(),
            "OnClick", new UnityEvent(), "enter", new UnityEvent(), "up", new UnityEvent(), "ondisable", new UnityEvent());
        UI("date", row.transform, typeof(Text));
        UI("name", row.transform, typeof(Text));
        Button("delete", row.transform);
        row.SetActive(false);

        Page("creators", monitor);
        var language = UI("language", Page("language", monitor), typeof(Dropdown)).GetComponent<Dropdown>();
        // The dropdown's captionText is wired to a Text child made just for it.
        language.captionText = UI("caption", language.transform, typeof(Text)).GetComponent<Text>();

        var settings = Page("settings", monitor);
        var key = UI("key", settings);
        UI("key", key.transform, typeof(Text));
        UI("action", key.transform, typeof(Text));
        // The key row, with its key and action texts, becomes the hidden keyPref template under
        // the settings page, which is also passed as keysPivot.
        key.SetActive(false);
        Set(settings.gameObject.AddComponent<GameSettings>(), "music", UI("music", settings, typeof(Slider)).GetComponent<Slider>(),
            "totalSound", UI("totalSound", settings, typeof(Slider)).GetComponent<Slider>(),
            "sensitivity", UI("sensitivity", settings, typeof(Slider)).GetComponent<Slider>(),
            "mouseInvertX", UI("mouseInvertX", settings, typeof(Toggle)).GetComponent<Toggle>(),
            "mouseInvertY", UI("mouseInvertY", settings, typeof(Toggle)).GetComponent<Toggle>(),
            "resolution", UI("resolution", settings, typeof(Dropdown)).GetComponent<Dropdown>(),
            "resetButton", Button("reset", settings).GetComponent<label>(), "keysPivot", settings, "keyPref", key, "keyColor", Color.gray);

        // Both curves ease in and out from 0 to 1 over one unit of time.
        Set(new GameObject("MenuManager").AddComponent<MenuManager>(), "cam", cam, "buttonPref", button, "monitorCanvas", monitor.gameObject,
            "loadPref", row, "menuRoot", menuRoot.transform, "floatingImage", UI("floatingImage", canvas, typeof(Image)).transform,
            "initialized", initialized, "curve", AnimationCurve.EaseInOut(0, 0, 1, 1), "menuCurve", AnimationCurve.EaseInOut(0, 0, 1, 1),
            "endpos", new Vector3(0, 1, -2), "clickSound", new AudioClip(), "menuClick", new AudioClip(), "menuBack", new AudioClip(),
            "menuMusic", new AudioClip());
    }

    /// <summary>
    /// SetParent with false keeps the new object's local position, rotation and scale as they are,
    /// rather than changing them to keep its old world pose. The extra components are added in the
    /// order given.
    /// </summary>
    static GameObject UI(string name, Transform parent, params Type[] components)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        foreach (var c in components) go.AddComponent(c);
        return go;
    }

    /// <summary>
    /// A canvas is made as a root object, with no parent; pages and elements are then built under
    /// it with UI.
    /// </summary>
    static Transform Canvas(string name) => new GameObject(name, typeof(RectTransform), typeof(Canvas), typeof(GraphicRaycaster)).transform;

    /// <summary>
    /// A button is an Image together with the label component, parented like any other UI element.
    /// </summary>
    static GameObject Button(string name, Transform parent) => UI(name, parent, typeof(Image), typeof(label));

    // A page of the monitor, hidden until its menu button opens it, with its back button.
    static Transform Page(string name, Transform monitor)
    {
        var page = UI(name, monitor);
        Button("back", page.transform);
        page.SetActive(false);
        return page.transform;
    }

    // Serialized fields as the scene file holds them: name, value, name, value, ...
    static void Set(object target, params object[] fields)
    {
        // The arguments are read two at a time, so an odd count makes fields[i + 1] go out of
        // range. A name that GetField cannot find on the target's own type gives null, and
        // SetValue then throws. SetValue also throws when the value's type does not fit the field.
        for (int i = 0; i < fields.Length; i += 2)
            target.GetType().GetField((string)fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(target, fields[i + 1]);
    }
}
