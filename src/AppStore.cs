/*
 * Builds an app store window with three tabs: apps from the OS cache, purchased apps and apps read
 * from disk. Each tab's click handler restyles the tabs, rebuilds the app list through LoadLabels
 * and records itself in activelab. UpdateLabel creates one list entry and picks its state. A
 * running download or delete shows a progress bar; otherwise the entry offers delete, download or
 * buy. Actions that change an app's state either rebuild that entry at the same sibling index or
 * re-click a tab to rebuild the whole list. OnOpen and OnRollup reuse the tab handlers to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class AppStore : WindowData
{
    public Transform appPivot;
    public GameObject appPref;

    public Transform layout;
    public Transform layoutPref;
    OSInterface os;
    label activelab;

    /// <summary>
    /// Tab labels in creation order; index 1 must stay the purchased tab because a successful
    /// purchase clicks labs[1].
    /// </summary>
    label[] labs;
    public override void Initialize()
    {
        base.Initialize();
        os = Sing<OSInterface>.get;

        // Clears previously created tabs so that a repeated Initialize does not add a second set.
        Utils.Edit(layout, (x, y) => Destroy(x.gameObject));

        GameObject m_go = Instantiate(layoutPref.gameObject, layout);
        m_go.gameObject.SetActive(true);
        label m_l = m_go.GetComponent<label>();
        m_go.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(134); // мои приложения
        GameObject p_go = Instantiate(layoutPref.gameObject, layout);
        p_go.SetActive(true);
        label p_l = p_go.GetComponent<label>();
        p_go.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(135); // куплено приложений

        GameObject d_go = Instantiate(layoutPref.gameObject, layout);
        d_go.SetActive(true);
        label d_l = d_go.GetComponent<label>();
        d_go.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(145); // доступно приложений

        labs = new[] { m_l, p_l, d_l };
        // Every tab gets the same pressed and highlight colours; the active tab is distinguished
        // later by Activate.
        Utils.Modify(labs, x => {
            x.Init();
            x.pressedcolor = new Color(.8f, .8f, .8f, 1f);
            x.hlightColor = new Color(.85f, .85f, .85f, .85f);
            });
        // Activate dims every tab to half-transparent grey and enables highlighting on it, then
        // gives the clicked tab full opacity and turns its highlighting off. The other two
        // handlers repeat this logic.
        m_l.OnClick.AddListener(delegate { void Activate(label act)
            {
                Utils.Modify(labs, x =>
                {
                    x.pressedcolor = Color.white;
                    x.ChangeMainColor(new Color(.85f, .85f, .85f, .5f));
                    x.highlight = true;
                    x.hlited = false;
                });
                act.ChangeMainColor(new Color(.85f, .85f, .85f, 1f));
                act.highlight = false;
                act.hlited = false;
            }
            Activate(m_l);
            var ap = os.cachedApps;
            LoadLabels(ap, os.cachedApps.Length);
            activelab = m_l;
            }
        );
        p_l.OnClick.AddListener(delegate {
            void Activate(label act)
            {
                Utils.Modify(labs, x =>
                {
                    x.pressedcolor = Color.white;
                    x.ChangeMainColor(new Color(.85f, .85f, .85f, .5f));
                    x.highlight = true;
                    x.hlited = false;
                });
                act.ChangeMainColor(new Color(.85f, .85f, .85f, 1f));
                act.highlight = false;
                act.hlited = false;
            }
            Activate(p_l);
            // ToArray takes a snapshot, so buying an app while this list is shown does not change
            // the array being iterated.
            var ap = os.buyedApps.ToArray();
            LoadLabels(ap, ap.Length);
            activelab = p_l;
        });

        d_l.OnClick.AddListener(delegate {
            void Activate(label act)
            {
                Utils.Modify(labs, x =>
                {
                    x.pressedcolor = Color.white;
                    x.ChangeMainColor(new Color(.85f, .85f, .85f, .5f));
                    x.highlight = true;
                    x.hlited = false;
                });
                act.ChangeMainColor(new Color(.85f, .85f, .85f, 1f));
                act.highlight = false;
                act.hlited = false;
            }
            Activate(d_l);
            var ap = os.ReadDiskApps().Select(x => x.app).ToArray();
            LoadLabels(ap, ap.Length);
            activelab = d_l;
        });

        // Opening the window or restoring it without a remembered tab clicks the first tab.
        st_f = () => m_l.OnClick.Invoke();
    }

    /// <summary>
    /// Builds one entry under appPivot and returns it so callers can restore its sibling index. v
    /// is the set of apps on disk; it is passed unchanged to every rebuild. The checks run in a
    /// fixed order: downloading, deleting, on disk, bought, not bought. An app in more than one of
    /// these sets only shows the first matching state.
    /// </summary>
    GameObject UpdateLabel(DiskData.AppWrapper app, IEnumerable<DiskData.AppWrapper> v) {
        var wrp = app;
        bool cashed = v.Contains(wrp);
        bool bought = os.buyedApps.Contains(wrp);    
        GameObject obj;
        obj = Instantiate(appPref, appPivot);
        obj.SetActive(true);
        var l = obj.transform.Find("label");
        obj.transform.Find("ico").GetComponent<Image>().sprite = wrp.sprite;
        obj.transform.Find("name").GetComponent<Text>().text = Language.ReadSentence(wrp.name);
        l.Find("size").GetComponent<Text>().text = Language.ReadSentence(141) + ": " + wrp.size + " GB";
        label buy = l.Find("buy").GetComponent<label>();
        buy.Init();

        int sentId = 0;
        string descr = string.Empty;
        // While a download is running, the normal controls are hidden and replaced by the progress
        // bar.
        if (os.downloads.FindIndex(x => x.wrp == app) != -1)
        {
            var bobj = obj.transform.Find("progressBar");
            l.gameObject.SetActive(false);
            bobj.gameObject.SetActive(true);
            bobj.Find("state").GetComponent<Text>().text = Language.ReadSentence(149);
            // Cancelling destroys this entry and builds a fresh one at the same index, so the new
            // entry reflects whatever state CancelDownload leaves.
            bobj.Find("cancel").GetComponent<label>().OnClick.AddListener(delegate {
                     os.CancelDownload(app);
                    int id = obj.transform.GetSiblingIndex();
                    Destroy(obj);
                    UpdateLabel(app, v).transform.SetSiblingIndex(id);
            });
            Image bar = bobj.GetChild(0).GetComponent<Image>();
            // This per-update callback returns true, which ends it, once the entry is destroyed or
            // hidden. It also returns true when the download is no longer listed; in that case it
            // re-clicks the active tab to rebuild the whole list. Otherwise it copies the progress
            // into the bar and returns false.
            Sing<GlobalLoader>.get.Updater(delegate
            {
                if (obj == null || !obj.activeInHierarchy)
                    return true;
                var id = os.downloads.FindIndex(x => x.wrp == app);
                if (id == -1)
                {
                    activelab.OnClick.Invoke();
                    return true;
                }
                    
                bar.fillAmount = os.downloads.arr[id].progress;
                return false;
            });
        }
        else if (os.deletables.FindIndex(x => x.wrp == app) != -1)
        {
            var bobj = obj.transform.Find("progressBar");
            l.gameObject.SetActive(false);
            bobj.gameObject.SetActive(true);
            bobj.Find("state").GetComponent<Text>().text = Language.ReadSentence(150);
            bobj.Find("cancel").GetComponent<label>().OnClick.AddListener(delegate {
                    os.CancelDelete(app);
                    int id = obj.transform.GetSiblingIndex();
                    Destroy(obj);
                    UpdateLabel(app, v).transform.SetSiblingIndex(id);
            });
            Image bar = bobj.GetChild(0).GetComponent<Image>();
            Sing<GlobalLoader>.get.Updater(delegate
            {
                if (obj == null || !obj.activeInHierarchy)
                    return true;
                var id = os.deletables.FindIndex(x => x.wrp == app);
                if (id == -1)
                {
                    activelab.OnClick.Invoke();
                    return true;
                }
                    
                bar.fillAmount = os.deletables.arr[id].progress;
                return false;
            });
        }
        else if (cashed)
        {
            sentId = 142;
            descr = Language.ReadSentence(139);
            buy.ChangeMainColor(new Color(1, 0, 0));
            buy.OnClick.AddListener(delegate {
                if (wrp.native)
                {
                    os.NotifyBox(Language.ReadSentence(154));
                    os.PlaySound(PhoneSounds.No); return;
                }

                OSInterface.WaitData mod = new OSInterface.WaitData(app);
                os.Delete(mod);
                
                // The entry is rebuilt in place so it can pick up the deleting state if os.Delete
                // queued the app in deletables.
                int id = obj.transform.GetSiblingIndex();
                Destroy(obj);
                UpdateLabel(wrp, v).transform.SetSiblingIndex(id);
            });
        }
        else if (bought)
        {
            sentId = 143;
            descr = Language.ReadSentence(138);
            buy.ChangeMainColor(new Color(0, .3f, 1));
            buy.OnClick.AddListener(delegate
            {
                OSInterface.WaitData mod = new OSInterface.WaitData(app);
                os.Download(mod);

                int id = obj.transform.GetSiblingIndex();
                Destroy(obj);
                UpdateLabel(wrp, v).transform.SetSiblingIndex(id);
            });
        }
        else
        {
            // Free apps (price 0 or less) use sentences 147 and 146. Paid apps use 148 followed by
            // the price and currency, plus 144. For a price of 5, descr becomes sentence 148 + "
            // 5" + Money.currency.
            descr = wrp.price <= 0 ? Language.ReadSentence(147) : Language.ReadSentence(148) + " " + wrp.price + Money.currency;
            sentId = wrp.price <= 0 ? 146 : 144;
            buy.ChangeMainColor(new Color(0f, .84f, 0f));
            buy.OnClick.AddListener(delegate
            {
                Money m = Sing<Money>.get;
                // Payment is taken by card through Money. The payment sound plays only for a
                // nonzero price. The app is inserted at the front of buyedApps, and the purchased
                // tab is clicked, which rebuilds the list.
                if (m.MakePurchase(wrp.price, PayType.Card))
                {
                    if (wrp.price > 0)
                        os.PlaySound(PhoneSounds.Payment);
                    os.buyedApps.Insert(0, wrp);
                    labs[1].OnClick.Invoke();
                    return;
                }
                os.PlaySound(PhoneSounds.No);
                os.NotifyBox(Language.ReadSentence(153)); // недостаточно средств на вашем счете

            });
        }
        
        // sentId is still 0 here for entries in the download or delete state; their button label
        // sits inside the hidden controls.
        buy.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(sentId);
        l.Find("state").GetComponent<Text>().text = descr;
        return obj;
    }

    /// <summary>
    /// Returns without rebuilding while the window is inactive. Only the first len entries of arr
    /// are shown.
    /// </summary>
    void LoadLabels(DiskData.AppWrapper[] arr, int len)
    {
        if (!gameObject.activeInHierarchy)
            return;
        
        // Existing entries are destroyed before the new list is built.
        Utils.Edit(appPivot, (x, y) => Destroy(x.gameObject));
        // A deferred LINQ query, so each Contains call in UpdateLabel re-enumerates the collection
        // ReadDiskApps returned.
        var ls = os.ReadDiskApps().Select(x => x.app);
        int i;
        for (i = 0; i < len; i++)
        {
            UpdateLabel(arr[i], ls);
        }
    }

    public override void OnRollup(bool state)
    {
        base.OnRollup(state);
        // When state is false, the remembered tab is re-clicked to refresh its list, or the first
        // tab if none was chosen yet.
        if (!state)
        {
            if (activelab != null)
                activelab.OnClick.Invoke();
            else st_f();
        }
    }

    public override void OnOpen()
    {
        base.OnOpen();
        st_f();
    }
    /// <summary>
    /// Defaults to a no-op so OnOpen or OnRollup before Initialize does not fail.
    /// </summary>
    Action st_f = () => { };
}
