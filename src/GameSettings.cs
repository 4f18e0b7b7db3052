/*
 * Builds the settings menu and loads, saves and resets the static values on Controls through
 * reflection. The static constructor records the default of every field marked SettingSerialize
 * and lists every field marked LangId as a rebindable key, with a NoDoubles flag. Initialize wires
 * the sliders, toggles and resolution dropdown to Controls and creates one GameKey per listed
 * field. OnSelect and Update then let one selected key take the next pressed key from
 * availableKeys. SaveSettings writes the marked values as a positional JSON array, which
 * LoadSettings reads back in field order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using static Club.Saves.Save;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;
using Slider = UnityEngine.UI.Slider;
using Toggle = UnityEngine.UI.Toggle;

public class GameSettings : MonoBehaviour
{
    [SerializeField] Slider music;
    [SerializeField] Slider totalSound;
    [SerializeField] Slider sensitivity;
    [SerializeField] Toggle mouseInvertX;
    [SerializeField] Toggle mouseInvertY;
    [SerializeField] Dropdown resolution;
    [SerializeField] label resetButton;
    [SerializeField] Transform keysPivot;
    [SerializeField] GameObject keyPref;
    [SerializeField] Color keyColor;
    private Resolution[] cachedResolutions;
    private GameKey active;
    /// <summary>
    /// Only these keys can be bound; Update checks them in this order and takes the first one
    /// pressed.
    /// </summary>
    private KeyCode[] availableKeys = 
    {
        KeyCode.E, KeyCode.F, KeyCode.G, KeyCode.L, KeyCode.K, KeyCode.M, KeyCode.N,KeyCode.Q,KeyCode.R,KeyCode.Tab,KeyCode.V,KeyCode.X,KeyCode.Z,KeyCode.P,KeyCode.LeftShift,KeyCode.Return
    };
    private System.Action<GameKey, KeyCode> onSet = (GameKey a, KeyCode b) => { };
    private List<GameKey> gamekeys = new List<GameKey>();
    /// <summary>
    /// For each rebindable field: the field, its LangId code for the label text, and whether
    /// NoDoubles is present.
    /// </summary>
    private static List<(FieldInfo, int, bool)> fields = new List<(FieldInfo, int, bool)>();
    /// <summary>
    /// Holds the values as they stand when the static constructor runs; LoadSettings, a static
    /// member of this class, cannot run before that.
    /// </summary>
    private static List<(FieldInfo, object)> fieldDefaultValues = new List<(FieldInfo, object)>();

    public static string settingsPath { get => Directory.GetParent(Application.dataPath).FullName + "/settings.json"; }


    static GameSettings()
    {
        Type fieldsType = typeof(Controls);
        Type serializeType = typeof(SettingSerialize);

        foreach (var e in fieldsType.GetFields())
        {
            var a = e.GetCustomAttributes(serializeType, false);
            if (a == null || a.Length == 0)
            {
                continue;
            }

            fieldDefaultValues.Add((e, e.GetValue(null)));
        }

        Type langType = typeof(LangId);
        Type noDoubles = typeof(NoDoubles);

        foreach (var e in fieldsType.GetFields())
        {
            var a = e.GetCustomAttributes(langType, false);
            if (a == null || a.Length == 0)
            {
                continue;
            }

            var b = e.GetCustomAttributes(noDoubles, false);

            fields.Add((e, (a[0] as LangId).code, b != null && b.Length!=0));
        }
    }
    private void OnSelect(GameKey key)
    {
        if(active==key)
        {
            active.Deselect();
            active = null;
        }
        else
        {
            if(active!=null) active.Deselect();
            active = key;
            active.Select();
        }
    }
    public void Initialize()
    {
        resetButton.OnClick.AddListener(() => {
            LoadDefaultSettings();
            UpdateValues();
        });
        // Reversed so a dropdown index maps into this array; the last entry of Screen.resolutions
        // becomes option 0, the one LoadDefaultSettings picks.
        cachedResolutions = Screen.resolutions.Reverse().ToArray();
        List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
        cachedResolutions.Modify((x) =>
        {
            options.Add(new Dropdown.OptionData(x.ToString()));
        });
        resolution.options = options;
        music.onValueChanged.AddListener((x) => { Controls.music = x; NotifySettingsChange(); });
        totalSound.onValueChanged.AddListener((x) => { Controls.totalSound = x; NotifySettingsChange(); });
        sensitivity.onValueChanged.AddListener((x) => { Controls.sensitivity = x; });
        resolution.onValueChanged.AddListener((x) => { Controls.resolution = cachedResolutions[x]; NotifySettingsChange(); });
        mouseInvertX.onValueChanged.AddListener((x) => { Controls.invertMouseX = x ? 1 : 0; });
        mouseInvertY.onValueChanged.AddListener((x) => { Controls.invertMouseY = x ? 1 : 0; });
        // The wrapper reads the onSet field on each call, so it reaches the handlers the loop
        // below adds by ref. Delegates are immutable, so passing onSet itself would freeze its
        // current, empty list.
        Action<GameKey, KeyCode> actn = (x, y) => { onSet(x, y); };
        for (int i = 0; i < fields.Count; i++)
        {
            GameObject go = Instantiate(keyPref, keyPref.transform.parent);
            go.SetActive(true);
            GameKey key = go.AddComponent<GameKey>();
            gamekeys.Add(key);
            // Item3 is true for NoDoubles fields, so those keys get letDoubles false and give up a
            // clashing binding.
            key.Initialize(keyColor, fields[i].Item1, OnSelect, ref onSet, actn, !fields[i].Item3);
            go.transform.GetChild(1).GetComponent<Text>().text = Language.ReadSentence(fields[i].Item2, true);
        }
    }

    private void Update()
    {
        // A pressed key outside availableKeys is ignored, and the selected key stays active.
        if (Input.anyKeyDown && active!=null)
        {
            for (int i = 0; i < availableKeys.Length; i++)
            {
                if (Input.GetKeyDown(availableKeys[i]))
                {
                    active.KeyPressed(availableKeys[i]);
                    return;    
                }
            }
        }
    }

    public static void LoadDefaultSettings(bool updateLang = false)
    {
        // Saved first because the defaults may overwrite Controls.lang; unless updateLang is set,
        // the previous language is put back afterwards.
        LanguageType ltype = Controls.lang;
        Resolution[] system = Screen.resolutions;
        fieldDefaultValues.Modify((x) =>
        {
            x.Item1.SetValue(null, x.Item2);
        });
        // Replaces any stored default resolution with the last entry of Screen.resolutions.
        Controls.resolution = system[system.Length-1];
        if (updateLang) {
            Language.SetLanguage(Controls.lang);
        } else {
            Controls.lang = ltype;
        }
        NotifySettingsChange();
    }
    
    public static void SaveSettings()
    {
        string path = settingsPath;
        Type attrib = typeof(SettingSerialize);
        object[] arr;
        // Stores values only, without names; LoadSettings maps them back by position using the
        // same public-static and SettingSerialize filter.
        object[] values = typeof(Controls).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where((x) => { return ((arr = x.GetCustomAttributes(attrib, false)) != null && arr.Length != 0); })
            .Select((x) => x.GetValue(null)).ToArray();
        FileStream stream = new FileStream(path, FileMode.Create);
        stream.SetLength(0);
        stream.Position = 0;
        byte[] bytes = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(values, Saver.settings));
        stream.Write(bytes, 0, bytes.Length);
        stream.Flush();
        stream.Close(); stream.Dispose();
    }

    public static void LoadSettings()
    {
        if (!File.Exists(settingsPath))
        {
            LoadDefaultSettings(true);
            return;
        }

        FileStream stream = new FileStream(settingsPath, FileMode.Open);
        stream.Position = 0;
        byte[] arrbytes = new byte[stream.Length];
        stream.Read(arrbytes, 0, arrbytes.Length);
        stream.Close(); stream.Dispose();
        // Deserialized into object[], Json.NET yields whole numbers as long and fractional numbers
        // as double, which the loop below converts to each field's type.
        object[] values = JsonConvert.DeserializeObject<object[]>(Encoding.UTF8.GetString(arrbytes), Saver.settings);
        Type attrib = typeof(SettingSerialize);
        object[] arr;
        FieldInfo[] fields = typeof(Controls).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Where((x) => { return ((arr = x.GetCustomAttributes(attrib, false)) != null && arr.Length != 0); }).ToArray();
        // Converts everything before assigning anything, so a bad file leaves Controls unchanged;
        // y is the field's position. For example, a saved 0.5 arrives as a double and becomes a
        // float for a float field, and a long 3 for an enum field becomes the member with value 3
        // via Enum.Parse.
        try
        {
            fields.Modify((x, y) =>
            {
                if (values[y] is double)
                    values[y] = Convert.ChangeType((double)values[y], x.FieldType);
                else if (values[y] is long)
                    if (x.FieldType.IsEnum)
                    {
                        values[y] = Enum.Parse(x.FieldType, values[y].ToString());
                    }
                    else
                    {
                        values[y] = Convert.ChangeType(Convert.ToInt32(values[y]), x.FieldType);
                    }
                    
            });
        }
        catch
        {
            // Any failure here, including a file with fewer entries than fields, loads the
            // defaults and applies their language.
            LoadDefaultSettings(true);
            return;
        }
        fields.Modify((x, y) => {
            x.SetValue(null, values[y]);
        });
        NotifySettingsChange();
        Language.SetLanguage(Controls.lang);
    }

    public static void NotifySettingsChange()
    {
        // Always requests full screen, at the resolution stored in Controls.
        Screen.SetResolution(Controls.resolution.width,Controls.resolution.height,true, Controls.resolution.refreshRate);
        AudioListener.volume = Controls.totalSound;
        // FindObjectsOfType skips inactive objects, so only active ISettingsChanged behaviours are
        // told.
        var arr = FindObjectsOfType(typeof(MonoBehaviour)).Where((x) => { return x is ISettingsChanged; }).Select((x) => { return x as ISettingsChanged; }).ToArray();
        for (int i = 0; i < arr.Length; i++)
        {
            arr[i].OnSettingsChanged();
        }
    }
    public void UpdateValues()
    {
        // The WithoutNotify setters keep the listeners added in Initialize from firing while the
        // controls are refreshed from Controls.
        music.SetValueWithoutNotify(Controls.music);
        totalSound.SetValueWithoutNotify(Controls.totalSound);
        sensitivity.SetValueWithoutNotify(Controls.sensitivity);
        mouseInvertX.SetIsOnWithoutNotify(Controls.invertMouseX == 1);
        mouseInvertY.SetIsOnWithoutNotify(Controls.invertMouseY == 1);
        resolution.SetValueWithoutNotify(cachedResolutions.IndexOf((x) => x.Equals(Controls.resolution)));
        gamekeys.Modify((x) => x.UpdateValue());
    }

    public interface ISettingsChanged
    {
        void OnSettingsChanged();
    }
}
