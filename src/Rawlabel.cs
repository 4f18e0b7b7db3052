/*
 * Makes a RawImage act as a button. On a left press it swaps to a pressed texture or fades to a
 * darker tint. On release it restores the look and invokes OnClick only if the pointer is still
 * over this object. Hover can shrink the image and darken it. startcolor is the resting tint every
 * fade returns to, and ChangeMainColor and SetEarliestColor reset it along with the fade runner.
 * Lock stops press, release and hover-enter handling, while exit still stops a running resize.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class Rawlabel : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [HideInInspector]
    public RawImage image;
    public Texture2D pressedimage;
    public Texture2D defimage;

    private Color startcolor;
    private Vector2 startsize;
    private SingleCoroutine colorfader;
    public const float constfadetime = 0.2f;
    /// <summary>
    /// Tint captured on Awake, kept so SetEarliestColor can undo later ChangeMainColor calls.
    /// </summary>
    private Color earliestColor;

    public UnityEvent OnClick;
    public Color pressedcolor = new Color(0.5f, 0.5f, 0.5f);
    /// <summary>
    /// Set by Start; the first OnEnable runs before Start, so it skips restoring the look.
    /// </summary>
    bool started = false;
    public bool resize = false;
    public float sizecoeff = 0.95f;
    public bool highlight = false;
    private Coroutine resizecorut;
    bool locked = false;

    public UnityEvent enter;
    public UnityEvent up;
    public UnityEvent ondisable;

    public void Lock()
    {
        locked = true;
    }
    public void Unlock()
    {
        locked = false;
    }
    void Awake()
    {
        image = GetComponent<RawImage>();
        colorfader = new SingleCoroutine(image);
        earliestColor = image.color;
        startcolor = image.color;
        startsize = image.rectTransform.localScale;
    }

    void Start()
    {
        started = true;
    }

    public void SetEarliestColor()
    {
        startcolor = earliestColor;
        image.color = startcolor;
        colorfader.Reset();
    }

    public void ChangeMainColor()
    {
        startcolor = image.color;
        image.color = startcolor;
        colorfader.Reset();
    }

    public void ChangeMainColor(Color col)
    {
        startcolor = col;
        image.color = startcolor;
        colorfader.Reset();
    }

    void OnEnable()
    {
        Utils.Resize(image, startsize, 1, 0);
        if (!started)
            return;
        // A default texture, when set, takes precedence; otherwise only the tint is restored.
        if (defimage != null)
            image.texture = defimage;
        else
            image.color = startcolor;
    }
    /// <summary>
    /// Returns the screen point's position inside the rect as fractions of its on-screen size,
    /// using corners 0 (bottom-left), 1 (top-left) and 2 (top-right); a point 50 px right of the
    /// left edge of a 200 px wide rect gives x 0.25.
    /// </summary>
    public static Vector2 GetLocalPosition(RectTransform rect, Vector2 screenpos, Camera cam)
    {
        var ws = cam.ScreenToWorldPoint(screenpos);
        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        var screenpoints = corners.Select(x => { var p = cam.WorldToScreenPoint(x); return new Vector2(p.x, p.y); }).ToArray();
        var width = screenpoints[2].x - screenpoints[0].x;
        var height = screenpoints[1].y - screenpoints[0].y;
        return new Vector2((screenpos.x - screenpoints[0].x) / width, (screenpos.y - screenpoints[0].y) / height);
    }
    
    public void OnPointerDown(PointerEventData eventData)
    {
        if(locked) return;
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (pressedimage != null)
                image.texture = pressedimage;
            else
                colorfader.StartCoroutine(Utils.Fade(image,
                                startcolor * pressedcolor, constfadetime));
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (locked) return;
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if (defimage != null)
                image.texture = defimage;
            else
                colorfader.StartCoroutine(Utils.Fade(image,
                    startcolor, constfadetime));

            // Raycasting at the release position makes OnClick fire only when the release lands on
            // this object, so dragging off before releasing cancels the click.
            List<RaycastResult> cast = new List<RaycastResult>();
            EventSystem.current.RaycastAll(eventData, cast);

            for (int i = 0; i < cast.Count; i++)
            {
                if (cast[i].gameObject == gameObject)
                {
                    OnClick.Invoke();
                    return;
                }
            }

        }
    }



    public void Open(GameObject instance)
    {
        instance.SetActive(true);
    }

    void OnDisable()
    {
        ondisable.Invoke();
    }
  
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (locked) return;
        if (resize)
        {
            // The running resize coroutine is stopped before a new one starts, so the enter and
            // exit animations don't run at the same time.
            if (resizecorut != null)
            {
                image.StopCoroutine(resizecorut);
                resizecorut = null;
            }
            enter.Invoke();
            resizecorut = Utils.Resize(image, startsize, sizecoeff, 0.1f);
        }
        if (!highlight)
            return;
        // hlited keeps the fades paired: the darkening fade runs once per enter, and the restore
        // runs only after it.
        if (!hlited)
        {
            colorfader.StartCoroutine(Utils.Fade(image,
                        startcolor - new Color(0.1f, 0.1f, 0.1f, 0), constfadetime));
            hlited = true;
        }
    }
    bool hlited = false;
    public void OnPointerExit(PointerEventData eventData)
    {
        if (resize)
        {
            if (resizecorut != null)
            {
                image.StopCoroutine(resizecorut);
                resizecorut = null;
            }
            // When locked, exit stops any shrink in progress but leaves the scale where it stopped
            // and skips the up event.
            if (locked) return;
            up.Invoke();
            resizecorut = Utils.Resize(image, startsize, 1, 0.1f);
        }
        if (!highlight || locked)
            return;
        if (hlited)
        {
            colorfader.StartCoroutine(Utils.Fade(image,
                    startcolor, constfadetime, colorfader));
            hlited = false;
        }
    }
}
