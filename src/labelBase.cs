/*
 * Turns any Graphic on the same object into a button with press, release, hover-shrink and
 * highlight feedback, using fades that return to startcolor. Subclasses change the look through
 * three hooks. StartInit restores the look when the object is re-enabled after Start.
 * CustomPointerDown and CustomPointerUp return true to replace the default press or release fade.
 * OnClick fires on a left release only if a UI raycast at the release point still hits this
 * object.
 */
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Steamworks;

public class labelBase : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    private Color startcolor;
    private Vector2 startsize;
    private SingleCoroutine colorfader;
    private Graphic graphic;
    public const float constfadetime = 0.13f;
    /// <summary>
    /// Tint read on Awake; SetEarliestColor returns to it after ChangeMainColor has moved
    /// startcolor.
    /// </summary>
    private Color earliestColor;

    public Color pressedcolor = new Color(0.5f, 0.5f, 0.5f);
    public Color hlightColor = Color.white;
    bool started = false;
    public bool resize = false;

    public float sizecoeff = 0.95f;
    public bool highlight = false;
    private Coroutine resizecorut;
    bool locked = false;

    public UnityEvent OnClick = new UnityEvent();

    public void Lock()
    {
        locked = true;
    }
    public void Unlock()
    {
        locked = false;
    }
    /// <summary>
    /// Needs a Graphic on the same object, because the other members use the graphic and colorfader
    /// set here.
    /// </summary>
    protected void Awake()
    {
        graphic = GetComponent<Graphic>();
        colorfader = new SingleCoroutine(graphic);
        earliestColor = graphic.color;
        startcolor = graphic.color;
        startsize = graphic.rectTransform.localScale;
    }

    void Start()
    {
        started = true;
    }

    public void SetEarliestColor()
    {
        startcolor = earliestColor;
        graphic.color = startcolor;
        colorfader.Reset();
    }

    public void ChangeMainColor()
    {
        startcolor = graphic.color;
        graphic.color = startcolor;
        colorfader.Reset();
    }

    public void ChangeMainColor(Color col)
    {
        startcolor = col;
        graphic.color = startcolor;
        colorfader.Reset();
    }

    protected virtual void StartInit()
    {
        graphic.color = startcolor;
    }

    void OnEnable()
    {
        Utils.Resize(graphic, startsize, 1, 0);
        // The first OnEnable runs before Start, so StartInit runs only on later re-enables.
        if (!started)
            return;
        StartInit();
    }

    /// <summary>
    /// Same computation as in Rawlabel: a rect spanning screen x 100 to 300 with screenpos x 150
    /// gives (150-100)/200 = 0.25.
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

    protected virtual bool CustomPointerDown()
    {
        return false;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (locked)
            return;
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            // A subclass that returns true handles the press itself, and the tint fade is skipped.
            if(!CustomPointerDown())
                colorfader.StartCoroutine(Utils.Fade(graphic,
                                startcolor * pressedcolor, constfadetime));
        }
    }

    protected virtual bool CustomPointerUp()
    {
        return false;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (locked)
            return;
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            if(!CustomPointerUp())
                colorfader.StartCoroutine(Utils.Fade(graphic,
                    startcolor, constfadetime));

            // Every hit at the release point is checked for this object, not just the topmost one.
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

    /// <summary>
    /// White means no highlight color is set, so the resting tint is darkened by 0.1 per channel;
    /// any other color is used as it is.
    /// </summary>
    Color highlightCol => hlightColor == Color.white ? startcolor - new Color(0.1f, 0.1f, 0.1f, 0) : hlightColor;

    public bool hlited = false;
    public UnityEvent enter = new UnityEvent();
    public UnityEvent up = new UnityEvent();
    public UnityEvent ondisable = new UnityEvent();
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (locked)
            return;
        // enter fires on every unlocked enter, even without resize.
        enter.Invoke();
        if (resize)
        {
            if (resizecorut != null)
            {
                graphic.StopCoroutine(resizecorut);
                resizecorut = null;
            }
            resizecorut = Utils.Resize(graphic, startsize, sizecoeff, 0.1f);
        }
        if (!highlight)
            return;
        if (!hlited)
        {
            colorfader.StartCoroutine(Utils.Fade(graphic,
                        highlightCol, constfadetime));
            hlited = true;
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (resize)
        {
            if (resizecorut != null)
            {
                graphic.StopCoroutine(resizecorut);
                resizecorut = null;
            }
           
            // With resize on, a locked exit still stops the running shrink but neither restores
            // the scale nor invokes up.
            if (locked)
                return;
            resizecorut = Utils.Resize(graphic, startsize, 1, 0.1f);
            up.Invoke();
        }
        if (!highlight || locked)
            return;
        // Without resize, up fires here only when highlight is on and the label is unlocked, so a
        // label with neither highlight nor resize never fires up.
        if(!resize)
            up.Invoke();
        if (hlited)
        {
            colorfader.StartCoroutine(Utils.Fade(graphic,
                    startcolor, constfadetime, colorfader));
            hlited = false;
        }
    }
}
