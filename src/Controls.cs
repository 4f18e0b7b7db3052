/*
 * Holds the game settings as mutable static fields with their defaults: key bindings, mouse
 * sensitivity and inversion, volume levels, resolution and language. Fields are tagged with
 * SettingSerialize, some also with a LangId text code and with NoDoubles. The static constructor
 * only fills allkeys with every KeyCode value. No defaults are read from or written to anything
 * here.
 */
using UnityEngine;

public static class Controls
{
    /// <summary>
    /// Filled once by the static constructor, in the order Enum.GetValues returns the KeyCode
    /// values.
    /// </summary>
    public static KeyCode[] allkeys;
    [SettingSerialize]
    public static float sensitivity = 0.5f;
    [NoDoubles]
    [LangId(8844)]
    [SettingSerialize]
    public static KeyCode Run = KeyCode.LeftShift;
    [SettingSerialize]
    public static KeyCode MouseHit = KeyCode.Mouse0;
    [SettingSerialize]
    public static KeyCode MouseRight = KeyCode.Mouse1;
    [SettingSerialize]
    public static KeyCode Jump = KeyCode.Space;
    [SettingSerialize]
    [NoDoubles]
    [LangId(8834)]
    public static KeyCode Interact = KeyCode.R;
    [SettingSerialize]
    [LangId(8836)]
    [NoDoubles]
    public static KeyCode Throw = KeyCode.Q;
    [SettingSerialize]
    [LangId(8838)]
    [NoDoubles]
    public static KeyCode PutMode = KeyCode.F;
    /// <summary>
    /// Defaults to Q, the same key as Throw, and unlike Throw it carries no NoDoubles mark.
    /// </summary>
    [SettingSerialize]
    [LangId(8839)]
    public static KeyCode RotateLeft = KeyCode.Q;
    [SettingSerialize]
    [LangId(8840)]
    [NoDoubles]
    public static KeyCode RotateRight = KeyCode.E;
    [SettingSerialize]
    [LangId(8837)]
    [NoDoubles]
    public static KeyCode MebelMode = KeyCode.X;
    [SettingSerialize]
    [LangId(8842)]
    [NoDoubles]
    public static KeyCode EnterCar = KeyCode.Return;
    [SettingSerialize]
    [LangId(8841)]
    [NoDoubles]
    public static KeyCode Piss = KeyCode.P;
    [SettingSerialize]
    [LangId(8843)]
    [NoDoubles]
    public static KeyCode Binding = KeyCode.Tab;
    /// <summary>
    /// Defaults to Tab, the same key as Binding, and has neither LangId nor NoDoubles.
    /// </summary>
    [SettingSerialize]
    public static KeyCode Stats = KeyCode.Tab;
    [SettingSerialize]
    public static float music = 0.12f;
    [SettingSerialize]
    public static float totalSound = 1.0f;
    [SettingSerialize]
    public static int invertMouseX = 0;
    [SettingSerialize]
    public static int invertMouseY = 0;
    [SettingSerialize]
    public static Resolution resolution;
    [SettingSerialize]
    public static LanguageType lang = LanguageType.English;
    static Controls()
    {
        // Enum.GetValues returns an untyped Array, so each element is cast back to KeyCode and
        // copied into the typed array.
        System.Array all = System.Enum.GetValues(typeof(KeyCode));
        allkeys = new KeyCode[all.Length];
        for (int i = 0; i < all.Length; i++)
        {
            allkeys[i] = (KeyCode)all.GetValue(i);
        }
    }
}
