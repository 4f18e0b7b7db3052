/*
 * Shows a reminder with a countdown on its OK button, and the dialog cannot be closed until the
 * countdown ends. Open resizes the panel to the text and starts a per-second updater tied to a
 * session number. Both the OK button and the escape handler check allowClose.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ReminderDialog : PlayerDialog
{
    [SerializeField] label ok;

    Text labTxt;
    [SerializeField] Text txt;

    GlobalLoader loader;
    RectTransform self;
    Player pl;

    float heightOffset = 135;
    float timer = 0;
    bool allowClose = true;
    bool inited=false;
    int currentSession;

    public override bool resetSize => false;

    public override void OnClose()
    {
    }

    /// <summary>
    /// Open calls this too, so setup can run before Unity does; the inited flag keeps listeners
    /// from being registered twice.
    /// </summary>
    void Awake()
    {
        if (inited) return;
        inited = true;
        pl = Sing<Player>.get;
        loader = Sing<GlobalLoader>.get;
        // Escape closes the dialog only while it is active and the countdown has finished.
        loader.WantEscape(this, CloseDialog, () => gameObject.activeInHierarchy && allowClose);

        labTxt = ok.transform.GetChild(0).GetComponent<Text>();

        self = GetComponent<RectTransform>();

        ok.OnClick.AddListener(() =>
        {
            if (allowClose)
            {
                pl.PlaySound(PhoneSounds.OpenWindow, 0.2f);
                CloseDialog();
            }
            else
            {
                pl.PlaySound(PhoneSounds.No, 0.2f);
            }
        });
    }
    

    public void Open(string text, int wTime)
    {
        Awake();

        txt.text = text;
        timer = 0;
        allowClose = false;
        // Each Open bumps the session, so an updater left from an earlier Open returns true on its
        // next tick without touching the label or allowClose.
        currentSession++;
        int sess = currentSession;
        
        Vector2 s = self.sizeDelta;
        // The panel height is 135 plus the text's preferred height plus 3, so 40 pixels of text
        // gives 178.
        s.y = heightOffset + txt.preferredHeight + 3;
        self.sizeDelta = s;
        s = txt.rectTransform.sizeDelta;
        s.y = txt.preferredHeight + 3;
        txt.rectTransform.sizeDelta = s;

        labTxt.text = Language.ReadSentence(7205) + "(" + wTime + ")";
        loader.SecondUpdater(x =>
        {
            if (currentSession != sess)
                return true;
            timer += x;
            // The remaining seconds are rounded. With wTime 5 and timer 2.4 the label shows (3).
            labTxt.text = Language.ReadSentence(7205) + "(" + (wTime - Mathf.RoundToInt(timer)) + ")";
            if (timer > wTime)
            {
                labTxt.text = Language.ReadSentence(7205);
                allowClose = true;
                return true;
            }
            return false;
        });
    }

    public override void LoadData(object data)
    {
    }
}
