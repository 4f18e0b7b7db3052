/*
 * Yes/no dialog: Open sets the message and stores the callback, and each button passes true or
 * false to it before closing the window through os.OnExit. The Locker callback pulses the window's
 * scale along ntfyCurve for 0.1 seconds and plays PhoneSounds.No.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
public class SelectBox : WindowData
{
    public Text text;
    public label ok;
    public label cancel;
    OSInterface os;
    public Transform locker;
    public AnimationCurve ntfyCurve;
    System.Action<bool> act = (a) => { };
    public override void Initialize()
    {
        os = Sing<OSInterface>.get;
        locker.gameObject.AddComponent<ComputerWindow.Locker>().Init(wnd, (q) => { os.Animate(wnd, (x, y, z) => { ((Transform)x[0]).localScale = Vector3.one + Vector3.one * 0.05f * ntfyCurve.Evaluate(y); }, 0.1f); os.PlaySound(PhoneSounds.No); });
        ok.OnClick.AddListener(() => { act(true); os.OnExit(wnd); });
        cancel.OnClick.AddListener(() => { act(false); os.OnExit(wnd); });
    }
    public void Open(string text, System.Action<bool> onselect)
    {
        this.text.text = text;
        act = onselect;
    }
}
