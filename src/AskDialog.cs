/*
 * Shows a yes/no dialog. Open sets the text and fits the height to it, then stores one action for
 * each answer. Each button plays a sound, runs its action once, clears it and closes the dialog.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class AskDialog : PlayerDialog
{
    [SerializeField]
    label yes, no;
    [SerializeField]
    Text txt;
    GlobalLoader loader;
    private RectTransform self;

    private float heightOffset = 105;

    Player pl;
    Action yesAction;
    Action noAction;

    public override bool resetSize => false;

    public override void OnClose()
    {
        
    }

    /// <summary>
    /// Open calls Awake itself, so setup can run before Unity does; this flag keeps it to one run.
    /// </summary>
    private bool inited = false;
    private void Awake()
    {
        if (inited) return;
        inited = true;
        pl = Sing<Player>.get;
        loader = Sing<GlobalLoader>.get;
        loader.WantEscape(this, CloseDialog, () => gameObject.activeInHierarchy, false, 13);
        self = GetComponent<RectTransform>();
        yes.OnClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            pl.PlaySound(PhoneSounds.OpenWindow, 0.2f);
            if (yesAction != null) {
                yesAction();
                // Clearing the action after use keeps a later answer from running it again.
                yesAction = null;
            };
            CloseDialog();
        }));
        no.OnClick.AddListener(new UnityEngine.Events.UnityAction(() =>
        {
            pl.PlaySound(PhoneSounds.No, 0.2f);
            if (noAction != null)
            {
                noAction();
                noAction = null;
            };
            CloseDialog();
        }));
    }

    public void Open(string text, Action onYesAction, Action onNoAction)
    {
        Awake();
        txt.text = text;

        Vector2 delt = self.sizeDelta;
        // The dialog height is 105 plus the text's preferred height plus 3. A 40-unit text gives
        // 148.
        delt.y = heightOffset + txt.preferredHeight + 3;
        self.sizeDelta = delt;

        delt = txt.rectTransform.sizeDelta;
        delt.y = txt.preferredHeight + 3;
        txt.rectTransform.sizeDelta = delt;

        yesAction = onYesAction;
        noAction = onNoAction;
    }

    public override void LoadData(object data)
    {

    }
}
