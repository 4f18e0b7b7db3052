/*
 * A junk cleaner window that switches between a default state showing the clean button and a scan
 * state showing a progress bar and a cancel button. Clean starts a per-frame updater through
 * GlobalLoader. The updater fills the bar over total junk / 10 seconds, then removes each disk's
 * junk and reports the amount. Cancel, or the bar leaving the hierarchy, stops the updater early.
 * A one-element bool array shared by both button handlers and the updater carries the cancel flag.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class FCleanerApp : WindowData
{
    Text endText;
    label clean;
    Image progressBar;
    label cancel;
    OSInterface os;
    GlobalLoader loader;
    Color blucol;
    public override void Initialize()
    {
        base.Initialize();
        os = Sing<OSInterface>.get;
        loader = Sing<GlobalLoader>.get;
        endText = transform.GetChild(0).Find("endText").GetComponent<Text>();
        clean = transform.GetChild(0).Find("clean").GetComponent<label>();
        progressBar = transform.GetChild(0).Find("progressBar").GetChild(0).GetComponent<Image>();
        cancel = transform.GetChild(0).Find("cancel").GetComponent<label>(); 
        blucol = clean.GetComponent<Image>().color;
        // Boxed in an array so that StartClean and its updater see writes made by the cancel
        // handler.
        var cancelled = new bool[1];
        cancel.OnClick.AddListener(() => 
        {
            cancelled[0] = true;
            LoadDefState();
        });
        clean.OnClick.AddListener(() => 
        {
            LoadScanState();
            StartClean(cancelled);
        });
    }
    public override void OnOpen()
    {
        base.OnOpen();
        LoadDefState();
    }
    public override void OnRollup(bool state)
    {
        base.OnRollup(state);
        if (!state)
        {
            LoadDefState();
        }
    }

    void StartClean(bool[] cancelled)
    {
        if (os.disks == null) return;
        float alljunk = Utils.AddVals(os.disks, (x) => x.junk);
        // Example: 25 Gb of junk across all disks gives 2.5 seconds of progress.
        float time = alljunk / 10;
        float timer = 0;
        // Reset here because a cancel flag left from an earlier run would stop this run on its
        // first frame.
        cancelled[0] = false;
        loader.Updater(() => 
        {
            if (cancelled[0] || !progressBar.gameObject.activeInHierarchy)
            {
                // Reaching here without a cancel means the bar left the hierarchy, so a notice box
                // is shown.
                if (!cancelled[0])
                    os.NotifyBox(Language.ReadSentence(274));
                return true;
            }
            
            float delta = timer / time;
            progressBar.fillAmount = delta;
            endText.text = Language.ReadSentence(275) + " " + ((int)(delta * 100)) + "%";
            // Junk is removed only after the timer passes the full duration, so a cancelled run
            // leaves the disks untouched.
            if (timer > time)
            {
                endText.text = Language.ReadSentence(276) + " " + Math.Round(alljunk, 1) + " Gb";
                Utils.Modify(os.disks, (x) => x.RemoveJunk(x.junk));
                cancel.ChangeMainColor(blucol);
                cancel.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(226);
                return true;
            }
            // The timer advances after the check, so completion is detected on the frame after it
            // passes time.
            timer += Time.deltaTime;

            return false;
        });
    }

    void LoadScanState()
    {
        cancel.gameObject.SetActive(true);
        progressBar.transform.parent.gameObject.SetActive(true);
        clean.gameObject.SetActive(false);
        cancel.SetEarliestColor();
        cancel.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(151);
    }

    void LoadDefState()
    {
        endText.text = string.Empty;
        cancel.gameObject.SetActive(false);
        progressBar.transform.parent.gameObject.SetActive(false);
        clean.gameObject.SetActive(true);
    }
}
