/*
 * Cross-fades a UI cursor from its current sprite to the sprite for a given CursorType. Awake
 * builds a sprite table from Resources plus inspector overrides. Fade starts a coroutine that
 * shows the new sprite on a second Image, shifts alpha from the main image to it, then moves the
 * sprite onto the main image and hides the overlay. A new Fade stops the running one, and OnEnable
 * resets to the default sprite at full alpha.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CursorFade : MonoBehaviour
{
    public Image cursor;
    public Image cursordelta;

    [System.Serializable]
    public struct CursorImage
    {
        public CursorType ctype;
        public Sprite image;
    }

    public CursorImage[] customCursors;

    /// <summary>
    /// Fader and OnEnable index this directly, so a CursorType with no entry throws
    /// KeyNotFoundException.
    /// </summary>
    Dictionary<CursorType, Sprite> cp = new Dictionary<CursorType, Sprite>();

    /// <summary>
    /// Elapsed time of the running fade; reset to 0 only when a fade completes or on enable.
    /// </summary>
    private float deltatime = 0;

    private void Awake()
    {

        // Dictionary.Add throws on a repeated key, so each built-in type may appear once here.
        cp.Add(CursorType.Take, Resources.Load<Sprite>("Icons/TakeIco"));
        cp.Add(CursorType.Default, Resources.Load<Sprite>("Icons/DefIco"));
        cp.Add(CursorType.Money, Resources.Load<Sprite>("Icons/money"));
        cp.Add(CursorType.Empty, Resources.Load<Sprite>("Icons/empty"));
        cp.Add(CursorType.Wrench, Resources.Load<Sprite>("Icons/wrench"));
        cp.Add(CursorType.Screwdriver, Resources.Load<Sprite>("Icons/vertka"));
        cp.Add(CursorType.Door, Resources.Load<Sprite>("Icons/door"));
        cp.Add(CursorType.Ignition, Resources.Load<Sprite>("Icons/ignition"));
        cp.Add(CursorType.Cap, Resources.Load<Sprite>("Icons/Cap"));
        cp.Add(CursorType.CarDoor, Resources.Load<Sprite>("Icons/cardoor"));
        cp.Add(CursorType.CarTrunk, Resources.Load<Sprite>("Icons/cartrunk"));
        cp.Add(CursorType.Light, Resources.Load<Sprite>("Icons/light"));
        // Inspector overrides get set after the built-in icons, so they replace any built-in icon
        // for the same CursorType.
        customCursors.Modify(x => cp[x.ctype] = x.image);
    }

    Coroutine corut = null;

    public void Fade(CursorType typ,float time)
    {
        if(corut != null)
        {
            // deltatime is not cleared here, so the new fade begins as far into its duration as
            // the stopped one had reached.
            StopCoroutine(corut);
            corut = null;
        }
        corut = StartCoroutine(Fader(typ, time));
    }

    IEnumerator Fader(CursorType typ, float time)
    {
        Color pr = cursor.color;
        Color newcol = cursordelta.color;
        pr.a = 1;
        newcol.a = 0;
        cursordelta.enabled = true;
        cursordelta.sprite = cp[typ];
        cursor.color = pr;
        cursordelta.color = newcol;
        // Example: time 0.5 and 0.1 s elapsed gives progress 0.2, main alpha 0.8, overlay alpha
        // 0.2. A time of 0 or less skips the loop and swaps the sprite at once.
        while (deltatime < time)
        {
            deltatime += Time.deltaTime;
            float progress = deltatime / time;
            pr.a = 1 - progress;
            newcol.a = progress;
            cursor.color = pr;
            cursordelta.color = newcol;
            yield return null;
        }
        // The main image is back at full alpha with the new sprite before the overlay is hidden,
        // so the switch shows no jump.
        pr.a = 1;
        cursor.color = pr;
        cursor.sprite = cp[typ];
        cursordelta.enabled = false;
        corut = null;
        deltatime = 0;
    }

    private void OnEnable()
    {
        // Coroutines stop when the object is deactivated, which can leave corut and deltatime from
        // a half-finished fade; they are cleared here.
        StopAllCoroutines();
        deltatime = 0;
        corut = null;
        Color a = cursor.color;
        a.a = 1;
        cursor.color = a;
        cursor.sprite = cp[CursorType.Default];
        cursordelta.enabled = false;
    }
}
