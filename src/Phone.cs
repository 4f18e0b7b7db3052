/*
 * Runs the phone UI. A click on an icon records the icon's position as a pivot and opens that
 * icon's window with an animated reveal: the window sits under a masking rect that grows from the
 * pivot to full size. Home closes the first active window and raises the home event. Notify slides
 * a banner in and out. Window animations share one SingleCoroutine, created in Start, and ShowUp
 * and ShutDown ignore calls while it runs. The banner uses a second SingleCoroutine created in
 * Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class Phone : MonoBehaviour, IDay
{
    [System.Serializable]
    public struct Notifier
    {
        public Image image;
        public Text text;

        public RectTransform main;
        /// <summary>
        /// Uses Unity rich text to put the sender's name in bold on the first line, with the
        /// message below it.
        /// </summary>
        public void Set(string text, string name, Sprite image)
        {
            this.text.text = $"<b>{name}</b>\n{text}";
            this.image.sprite = image;
        }
    }
    /// <summary>
    /// Captured from phoneTrans in Awake; PhoneCamera eases the phone back to this pose when a
    /// session ends.
    /// </summary>
    public Vector3 startPos {get ; private set; }

    public Vector3 startRot {get;private set;}
    public Notifier notifier;
    public GameObject lockpanel;
    public RectTransform masker;
    /// <summary>
    /// Created in Start, so ShowUp and ShutDown need Start to have run first.
    /// </summary>
    SingleCoroutine corut;
    /// <summary>
    /// Full size and resting position of the masker, taken in Start; they are the end points of
    /// every open and close animation.
    /// </summary>
    Vector2 stsize;
    Vector3 stpos;
    public Transform windowsRoot;
    public AnimationCurve smoothcurve;
    public AnimationCurve smoothcurveOff;
    Pivoter pivoter;
    AudioSource source;
    public void Move(Action<Transform> act)
    {
        act.Invoke(phoneTrans);
    }
    public Transform phoneTrans;
    public Ico[] icos;
    void Awake()
    {
        startPos = phoneTrans.transform.localPosition;

        startRot = phoneTrans.transform.localEulerAngles;
        // The delegate clears the icon's existing click listeners before adding its own, so a
        // repeated Awake does not stack handlers. Each click records the pivot first and then
        // opens the icon's window.
        Utils.Modify(icos, delegate (Ico x)
        {
            x.ico.OnClick.RemoveAllListeners();
            x.ico.OnClick.AddListener(delegate ()
            {
                SetPivot(x.ico.GetComponent<RectTransform>());
                ShowUp(x.window.gameObject);
            });
        });
        // Created in Awake, unlike corut, so Notify works before Start. The banner's resting
        // position is only captured in Start, though.
        notifcorut = new SingleCoroutine(this);
        // Reuses an AudioSource already on the object and adds one only when none exists.
        if((source = GetComponent<AudioSource>())== null)source = gameObject.AddComponent<AudioSource>();
    }
    public void PlayShot(AudioClip clip, float volume){
        source.PlayOneShot(clip,volume);
    }
    public void PlayShot(AudioClip clip){
        source.PlayOneShot(clip,0.1f);
    }
    void Start()
    {
        notifstartpos = notifier.main.localPosition;
        Sing<DayCycle>.get.RegisterSelf(this);
        stsize = masker.sizeDelta;
        stpos = masker.localPosition;
        // Stored in a static field so any Pivoter whose pivot is used up falls back to the
        // masker's resting position.
        Pivoter.stpos = stpos;
        corut = new SingleCoroutine(this);
    }
    public void SetPivot(RectTransform invoker)
    {
        // Reparents the icon for a moment, keeping its world position, so that its localPosition
        // is given in the masker's space. The old parent and sibling index are then restored, so
        // the layout order does not change.
        int i = invoker.GetSiblingIndex();
        Transform par = invoker.parent;
        invoker.SetParent(masker.parent, true);
        pivoter = Pivoter.Create(invoker.localPosition);
        invoker.SetParent(par, true);
        invoker.SetSiblingIndex(i);
    }
    public void Notify(INotifable noti, string text, string sender, bool sounded)
    {
        if(sounded)PlayShot(PhoneSounds.Notify);
        // The callback deactivates the banner object; notif activates it again at its start.
        notifcorut.StartCoroutine(notif(0.3f, startYpos, endYpos), () => notifier.main.gameObject.SetActive(false));
        notifier.Set(text, sender, noti.notifyImage);
    }

    [HeaderAttribute("Notifier")]
    public float startYpos;
    public float endYpos;
    public AnimationCurve notifcurve;
    Vector3 notifstartpos;
    SingleCoroutine notifcorut;
    /// <summary>
    /// Moves only the banner's y along notifcurve from startpos to endpos over time seconds, holds
    /// for 1.2 s, then plays the curve backwards. LerpUnclamped lets a curve that overshoots 1
    /// carry the banner past endpos. For example, with time 0.3 and timer 0.15, delta is 0.5.
    /// </summary>
    IEnumerator notif(float time, float startpos, float endpos)
    {
        notifier.main.gameObject.SetActive(true);
        float timer = 0;
        Vector3 stp = notifstartpos;
        while (timer < time)
        {
            timer += Time.deltaTime;
            // The last frame can push timer past time, so delta may go above 1; the assignment
            // after the loop snaps the banner to endpos.
            float delta = timer / time;
            stp.y = Mathf.LerpUnclamped(startpos, endpos, notifcurve.Evaluate(delta));
            notifier.main.localPosition = stp;
            yield return null;
        }
        stp.y = endpos;
        notifier.main.localPosition = stp;
        yield return new WaitForSeconds(1.2f);
        timer = 0;
        while (timer < time)
        {
            timer += Time.deltaTime;
            // Runs delta from 1 down to about 0, so the exit retraces the entry curve in reverse
            // before the original position is restored.
            float delta = 1 - (timer / time);
            stp.y = Mathf.LerpUnclamped(startpos, endpos, notifcurve.Evaluate(delta));
            notifier.main.localPosition = stp;
            yield return null;
        }
        notifier.main.localPosition = notifstartpos;
        notifcorut.EndCoroutine();
    }
    /// <summary>
    /// The event's add accessor removes the handler before adding it, so subscribing the same
    /// handler twice leaves one copy.
    /// </summary>
    Action gohome;
    public event Action home
    {
        add
        {
            gohome -= value;
            gohome += value;
        }
        remove
        {
            gohome -= value;
        }
    }

    /// <summary>
    /// Raises home without closing any window. It needs at least one subscriber, since gohome is
    /// null otherwise.
    /// </summary>
    public void GoHomeDirty(){
        gohome();
    }
    public void Home()
    {
        // Finds the first active window and disables all of them. ShutDown then makes that window
        // active again so it can animate its close. If a window animation is already running,
        // ShutDown returns at once and the window simply stays disabled.
        int ind = -1;
        for (int i = 0; i < windowsRoot.childCount; i++)
        {
            if (windowsRoot.GetChild(i).gameObject.activeSelf)
            {
                ind = i;
                break;
            }
        }
        Utils.DisableChilds(windowsRoot);
        if (ind != -1)
        {
            ShutDown(windowsRoot.GetChild(ind).gameObject);
        }
        gohome();
    }
    /// <summary>
    /// A one-shot pivot. The first Use returns the clicked icon's position, and every later Use
    /// returns the shared resting position stpos.
    /// </summary>
    struct Pivoter
    {
        public static Vector3 stpos;
        Vector3 pivot;
        bool used;
        public Vector3 Use()
        {
            if (!used)
            {
                used = true;
                return pivot;
            }
            else return stpos;
        }
        public static Pivoter Create(Vector3 piv)
        {
            return new Pivoter() { used = false, pivot = piv };
        }
    }
    IEnumerator enumerOn(GameObject obj, float fadetime)
    {
        // pivoter is a struct field that is not readonly, so Use changes it in place. An icon at
        // (-100, 200) makes the window grow from that point, and a later close shrinks toward
        // stpos instead.
        Vector3 startposition = (pivoter.Use());
        obj.SetActive(true);
        // Active for the whole animation and hidden at its end.
        lockpanel.SetActive(true);
        int index = obj.transform.GetSiblingIndex();
        Transform startParent = obj.transform.parent;
        // While parented under the masker, the window is clipped by the growing rect; its parent
        // and sibling index are restored at the end.
        obj.transform.SetParent(masker.transform, true);
        masker.gameObject.SetActive(true);
        float timer = 0;
        masker.sizeDelta = Vector2.zero;
        masker.localPosition = startposition;
        while (timer < fadetime)
        {
            timer += Time.deltaTime;
            float delta = timer / fadetime;

            delta = smoothcurve.Evaluate(delta);
            // Vector3.Lerp clamps its factor, so a curve value above 1 stops at stpos and stsize
            // rather than overshooting.
            masker.localPosition = Vector3.Lerp(startposition, stpos, delta);
            masker.sizeDelta = Vector2.Lerp(Vector2.zero, stsize, delta);
            yield return null;
        }
        masker.localPosition = stpos;
        masker.sizeDelta = stsize;
        obj.SetActive(true);
        masker.gameObject.SetActive(false);
        obj.transform.SetParent(startParent, true);
        obj.transform.SetSiblingIndex(index);
        lockpanel.SetActive(false);
        corut.EndCoroutine();
    }
    /// <summary>
    /// The reverse of enumerOn. The masker shrinks from full size to zero while moving toward the
    /// pivot, then it is reset to full size and the window is deactivated.
    /// </summary>
    IEnumerator enumerOff(GameObject obj, float fadetime)
    {
        Vector3 startposition = (pivoter.Use());
        obj.SetActive(true);
        lockpanel.SetActive(true);
        int index = obj.transform.GetSiblingIndex();
        Transform startParent = obj.transform.parent;
        obj.transform.SetParent(masker.transform, true);
        masker.gameObject.SetActive(true);
        float timer = 0;
        masker.sizeDelta = stsize;

        masker.localPosition = stpos;
        while (timer < fadetime)
        {
            timer += Time.deltaTime;
            float delta = timer / fadetime;
            delta = smoothcurveOff.Evaluate(delta);
            masker.localPosition = Vector3.Lerp(stpos, startposition, delta);
            masker.sizeDelta = Vector2.Lerp(stsize, Vector2.zero, delta);
            yield return null;
        }
        masker.sizeDelta = stsize;
        masker.localPosition = stpos;
        obj.SetActive(false);
        masker.gameObject.SetActive(false);
        obj.transform.SetParent(startParent, true);
        obj.transform.SetSiblingIndex(index);
        lockpanel.SetActive(false);
        corut.EndCoroutine();
    }
    [System.Serializable]
    public struct Ico
    {
        public label ico;
        public Transform window;
    }
    public void ShowUp(GameObject trans)
    {
        // Refused while any open or close animation runs; notifications use their own coroutine
        // and are not affected.
        if (corut.started) return;
        corut.StartCoroutine(enumerOn(trans, 0.3f));
    }
    public void ShutDown(GameObject trans)
    {
        if (corut.started) return;
        corut.StartCoroutine(enumerOff(trans, 0.3f));
    }
    public void ShutDown(GameObject trans, Action end)
    {
        if (corut.started) return;
        corut.StartCoroutine(enumerOff(trans, 0.3f), end);
    }
    void OnDestroy()
    {
        DayCycle cycle;
        // Sing may return null during teardown, so the day-cycle registration made in Start is
        // removed only when a DayCycle still exists.
        if ((cycle = Sing<DayCycle>.get) != null) cycle.UnRegisterSelf(this);
    }

    /// <summary>
    /// Empty body: Phone does nothing on a day change.
    /// </summary>
    public void DayUpdate(int day)
    {
        
    }
}
