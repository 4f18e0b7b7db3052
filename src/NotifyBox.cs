/*
 * A message window: Open sets its text, and the OK label closes it through OSInterface.OnExit. The
 * callback given to a Locker on the locker transform pulses the window's scale along ntfyCurve for
 * 0.1 s and plays the No sound.
 */
using UnityEngine;
using UnityEngine.UI;

public class NotifyBox : WindowData
{
    public Text text;
    public label ok;
    OSInterface os;
    public Transform locker;
    public AnimationCurve ntfyCurve;

    public override void Initialize()
    {
        os = Sing<OSInterface>.get;
        ok.OnClick.AddListener(() => os.OnExit(wnd));
        locker.gameObject.AddComponent<ComputerWindow.Locker>().Init(wnd, (q) =>
        {
            os.Animate(wnd, (RectTransform[] x, float y, bool z) =>
            {
                x[0].localScale = Vector3.one + Vector3.one * 0.05f * ntfyCurve.Evaluate(y);
            }, 0.1f);
            os.PlaySound(PhoneSounds.No);
        });
    }
    public void Open(string text)
    {
        this.text.text = text;
    }
}
