/*
 * Drives a three-page store window for shop, library and profile. All three pages read and change
 * the accounts and catalogue held by the SteamShop singleton. Initialize builds and centres the
 * top menu labels, sets up the purchase tick animation and wires the account chooser. Each
 * Load*Page method stores its index in currPage, shows only its own page, destroys the previous
 * rows and instantiates fresh ones from hidden template objects. OnOpen and OnRollup replay the
 * page stored in currPage, so the view is rebuilt from current state. Purchases pass through Money
 * and PhoneWallet before the game is added to the account, and download progress is polled through
 * a GlobalLoader.Updater callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using static SteamShop;

public class SteamApp : WindowData {

    public RectTransform upmenu;
    public GameObject upLabelPref;
    public GameObject buyPref, gamePrefInst, gamePrefNoInst;

    public GameObject accChoose;
    public GameObject accPref;
    public label[] enterNewAcc;

    public GameObject onBuy;

    /// <summary>
    /// Indexed 0 for shop, 1 for library and 2 for profile, matching the values the loaders write
    /// to currPage; at least three entries are required.
    /// </summary>
    public Transform[] pages;

    public Texture2D tickAnim;

    GlobalLoader ld;
    AnimatedImage animImag;
    OSInterface os;
    SteamShop steam;
    /// <summary>
    /// Index into the loader arrays built in OnOpen and OnRollup; each Load*Page sets it so
    /// reopening the window returns to the last page shown.
    /// </summary>
    int currPage = 0;

    public override void Initialize()
    {
        base.Initialize();

        ld = Sing<GlobalLoader>.get;
        steam = Sing<SteamShop>.get;
        os = Sing<OSInterface>.get;

        // Each tuple holds a localisation id, the label created for it and the RectTransform of
        // its text, so the second loop can space the labels by their measured widths.
        var upLabs = new (int locString, label lab, RectTransform rec)[]
            {
                (189, null, null),
                (190, null, null),
                (191, null, null)
            };
        float offset = 30;
        Action[] onclick = new Action[] {
                LoadShopPage,
                LoadLibraryPage,
                LoadProfilePage
            };
        for (int i = 0; i < upLabs.Length; i++)
        {
            // Copy of i for the listener; the for-loop variable is shared by all closures and
            // would read 3 after the loop, indexing past onclick.
            var q = i;
            var lo = UnityEngine.Object.Instantiate(upLabelPref, upLabelPref.transform.parent);
            lo.transform.position = upmenu.transform.position;
            var text = lo.transform.GetChild(0).GetComponent<Text>();
            text.text = Language.ReadSentence(upLabs[i].locString);
            var upr = text.GetComponent<RectTransform>();
            upLabs[i].rec = upr;
            // The text width is its preferred width plus 12 units of padding, and the same size is
            // copied to the clickable parent.
            upr.sizeDelta = new Vector2(text.preferredWidth + 12, upr.sizeDelta.y);
            lo.GetComponent<RectTransform>().sizeDelta = upr.sizeDelta;

            upLabs[i].lab = lo.GetComponent<label>();
            upLabs[i].lab.OnClick.AddListener(() => onclick[q]());
            lo.SetActive(true);
        }
        Vector3 mid = new Vector3();
        // Places each label to the right of the previous one: previous centre plus half of each
        // width plus the 30-unit gap. For example, widths 60 and 80 put the next centre 30 + 40 +
        // 30 = 100 units further right.
        for (int i = 1; i < upLabs.Length; i++)
        {
            var curr = upLabs[i].lab.transform;
            var pre = upLabs[i - 1].lab.transform;
            curr.localPosition = pre.localPosition + new Vector3(upLabs[i - 1].rec.sizeDelta.x / 2 + upLabs[i].rec.sizeDelta.x / 2 + offset, 0, 0);
            mid += curr.localPosition;
        }
        // mid holds only the positions of labels 1 and 2 but is divided by three, so it is their
        // mean together with label 0 taken at the origin; subtracting it moves that mean to zero.
        mid /= upLabs.Length;
        for (int i = 0; i < upLabs.Length; i++)
        {
            upLabs[i].lab.transform.localPosition -= mid;
        }


        // Tick animation on child 1 of the onBuy overlay, tinted blue; SetMaterialDirty makes the
        // graphic pick up the new settings.
        animImag = onBuy.transform.GetChild(1).gameObject.AddComponent<AnimatedImage>();
        animImag.color = new Color(0, 0.5f, 1);
        animImag.tex = tickAnim;
        animImag.needSmooth = false;
        animImag.SetMaterialDirty();

        //----AccChoose

        var accNameWindow = accChoose.transform.GetChild(0).Find("accNameWindow");

        // Child 1 of the chooser panel closes it, and child 2 opens the name window with its input
        // cleared.
        accChoose.transform.GetChild(0).GetChild(1).GetComponent<label>().OnClick.AddListener(() =>
        {
            accChoose.SetActive(false);
        });

        accChoose.transform.GetChild(0).GetChild(2).GetComponent<label>().OnClick.AddListener(() =>
        {
            accNameWindow.gameObject.SetActive(true);
            accNameWindow.GetComponentInChildren<InputField>().text = string.Empty;
        });

        accNameWindow.transform.Find("create").GetComponent<label>().OnClick.AddListener(() =>
        {
            var inF = accNameWindow.GetComponentInChildren<InputField>();
            // Names shorter than 4 characters are rejected with a notice before the shop is asked.
            if (inF.text.Length < 4)
            {
                os.NotifyBox(Language.ReadSentence(213));
                return;
            }
            // RegisterAccount refuses duplicate names and a 21st account; on success the chooser
            // list is rebuilt so the new account appears.
            if (steam.RegisterAccount(inF.text))
            {
                OpenAccountMenu();
            }
            else os.NotifyBox(Language.ReadSentence(214));
        });
        accNameWindow.transform.Find("cancel").GetComponent<label>().OnClick.AddListener(() =>
        {
            accNameWindow.gameObject.SetActive(false);
        });

        // Every enterNewAcc label opens the account chooser.
        enterNewAcc.Modify(x => x.OnClick.AddListener(() => OpenAccountMenu()));
    }

    /// <summary>
    /// Shows the chooser scrolled to the top with the name window hidden, then rebuilds one row per
    /// stored account.
    /// </summary>
    void OpenAccountMenu()
    {
        accChoose.SetActive(true);
        accPref.GetComponentInParent<ScrollRect>().verticalNormalizedPosition = 1;
        accChoose.transform.GetChild(0).Find("accNameWindow").gameObject.SetActive(false);
        // Child 0 is the hidden template and is kept. Unity defers Destroy to the end of the
        // frame, so childCount does not shrink while this loop runs and every old row is visited.
        for (int i = 1; i < accPref.transform.parent.childCount; i++)
        {
            Destroy(accPref.transform.parent.GetChild(i).gameObject);
        }
        for (int i = 0; i < steam.accs.Count; i++)
        {
            var q = UnityEngine.Object.Instantiate(accPref.gameObject, accPref.transform.parent);
            // Rows stack downward 21 units apart; for example, the third row (i = 2) sits 42 units
            // below the template.
            q.transform.localPosition -= i * new Vector3(0, 21, 0);
            q.SetActive(true);
            q.transform.GetChild(0).GetComponent<Text>().text = steam.accs[i].name;
            // The account is captured per iteration so each row's click enters its own account,
            // then shows the profile and closes the chooser.
            var accp = steam.accs[i];
            q.transform.GetComponent<label>().OnClick.AddListener(() =>
            {
                steam.EnterAccount(accp);
                LoadProfilePage();
                accChoose.gameObject.SetActive(false);
            });
        }
    }

    /// <summary>
    /// Rebuilds the page stored in currPage; the array order must match the indices the loaders
    /// assign.
    /// </summary>
    public override void OnOpen()
    {
        base.OnOpen();
        (new Action[] { LoadShopPage, LoadLibraryPage, LoadProfilePage })[currPage]();
    }

    public override void OnRollup(bool state)
    {
        base.OnRollup(state);
        // Only a false state triggers the rebuild of the current page.
        if (!state)
            (new Action[] { LoadShopPage, LoadLibraryPage, LoadProfilePage })[currPage]();
    }

    /// <summary>
    /// Builds one shop row per catalogue entry, with the buy button state chosen by the current
    /// account.
    /// </summary>
    void LoadShopPage()
    {
        currPage = 0;
        pages[1].gameObject.SetActive(false);
        pages[2].gameObject.SetActive(false);
        pages[0].gameObject.SetActive(true);
        onBuy.gameObject.SetActive(false);
        // Child 0 of the row parent is the template; old rows from index 1 on are removed.
        for (int i = 1; i < buyPref.transform.parent.childCount; i++)
        {
            Destroy(buyPref.transform.parent.GetChild(i).gameObject);
        }
        for (int i = 0; i < steam.cachedSteamApps.Length; i++)
        {
            // Per-row copy of the index for the purchase closure.
            int q = i;
            var obj = UnityEngine.Object.Instantiate(buyPref, buyPref.transform.parent);
            obj.SetActive(true);
            obj.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(203) + ": " + steam.cachedSteamApps[i].appwrp.price + Money.currency;
            var but = obj.transform.GetChild(1).GetComponent<label>();
            var img = but.GetComponent<Image>();
            // Three button states: owned, where the price is hidden and the button is disabled and
            // blue; not owned, where it reads as a buy button; and no account, where it is
            // disabled and blue.
            if (steam.currAcc != null)
            {
                if (steam.HasApp(steam.currAcc, steam.cachedSteamApps[i]))
                {
                    obj.transform.GetChild(0).gameObject.SetActive(false);
                    but.enabled = false;
                    but.transform.GetChild(1).GetComponent<Text>().text = Language.ReadSentence(208);
                    img.color = new Color(0, 0.6f, 1);
                }
                else
                {
                    but.transform.GetChild(1).GetComponent<Text>().text = Language.ReadSentence(144);
                }
            }
            else
            {
                but.enabled = false;
                img.color = new Color(0, 0.6f, 1);
                but.transform.GetChild(1).GetComponent<Text>().text = Language.ReadSentence(209);
            }
            but.OnClick.AddListener(() =>
            {
                // Affordability is only checked here. The wallet is charged after the tick
                // animation ends.
                if (Sing<Money>.get.CanPurchase(steam.cachedSteamApps[q].appwrp.price, PayType.Card))
                {
                    onBuy.SetActive(true);

                    animImag.Animate(false, 4, 10, 0.8f, 0.5f);
                    // Clearing first stops handlers from earlier clicks firing again and adding or
                    // charging twice.
                    animImag.ClearEndEvent();
                    os.PlaySound(PhoneSounds.Payment);
                    animImag.onEnd += () =>
                    {
                        onBuy.SetActive(false);
                        // When the payment fails, the handler returns without adding the game or
                        // rebuilding the page.
                        if (Sing<PhoneWallet>.get.MakePayment(steam.cachedSteamApps[q].appwrp.price, "Steam"))
                        {
                        }
                        else return;
                        steam.AddGame(steam.currAcc, steam.cachedSteamApps[q]);
                        // The rebuild shows the row in its owned state.
                        LoadShopPage();
                    };
                }
                else
                {
                    os.NotifyBox(Language.ReadSentence(8819));
                    os.PlaySound(PhoneSounds.No);
                }
            });
            // Children 2 to 6 show image, name, size, multiplayer flag and description; the name
            // and description fields are localisation ids.
            obj.transform.GetChild(2).GetComponent<Image>().sprite = steam.cachedSteamApps[i].sp;
            obj.transform.GetChild(3).GetComponent<Text>().text = Language.ReadSentence(steam.cachedSteamApps[i].appwrp.name);
            obj.transform.GetChild(4).GetComponent<Text>().text = Language.ReadSentence(204) + ": " + steam.cachedSteamApps[i].appwrp.size + " Gb";
            obj.transform.GetChild(5).GetComponent<Text>().text = Language.ReadSentence(205) + ": " + Language.ReadSentence(steam.cachedSteamApps[i].multiplayer ? 207 : 206);
            obj.transform.GetChild(6).GetComponent<Text>().text = Language.ReadSentence(steam.cachedSteamApps[i].description);
        }
    }

    /// <summary>
    /// Lists the current account's purchases as installed rows, downloading rows or download
    /// buttons.
    /// </summary>
    void LoadLibraryPage()
    {
        currPage = 1;
        pages[0].gameObject.SetActive(false);
        pages[2].gameObject.SetActive(false);
        pages[1].gameObject.SetActive(true);
        // The first two children of the row parent are kept; rows from index 2 on are destroyed.
        for (int i = 2; i < gamePrefInst.transform.parent.childCount; i++)
        {
            Destroy(gamePrefInst.transform.parent.GetChild(i).gameObject);
        }

        // The "empty" text explains a missing account or an empty library and ends the build
        // early.
        var retInf = pages[1].Find("empty").GetComponent<Text>();
        if (steam.currAcc == null)
        {
            retInf.enabled = true;
            retInf.text = Language.ReadSentence(210);
            return;
        }
        if (steam.currAcc.buyedApps.Count <= 0)
        {
            retInf.enabled = true;
            retInf.text = Language.ReadSentence(211);
            return;
        }
        retInf.enabled = false;
        var list = steam.currAcc.buyedApps;
        for (int i = 0; i < list.Count; i++)
        {
            // Purchases store catalogue indices, which GetWrapper maps back to catalogue entries.
            var wrp = steam.GetWrapper(list.arr[i].appid);
            if (os.HasOnDisk(wrp.appwrp))
            {
                var link = UnityEngine.Object.Instantiate(gamePrefInst, gamePrefInst.transform.parent);
                link.SetActive(true);
                link.transform.GetChild(0).GetComponent<Text>().text = list.arr[i].hours + Language.ReadSentence(202);

                link.transform.GetChild(2).GetComponent<Image>().sprite = wrp.sp;
                link.transform.GetChild(3).GetComponent<Text>().text = Language.ReadSentence(wrp.appwrp.name);
                link.transform.GetChild(4).GetComponent<Text>().text = Language.ReadSentence(204) + ": " + wrp.appwrp.size + " Gb";
                link.transform.GetChild(5).GetComponent<Text>().text = Language.ReadSentence(205) + ": " + Language.ReadSentence(wrp.multiplayer ? 207 : 206);
            }
            else
            {
                var obj = UnityEngine.Object.Instantiate(gamePrefNoInst, gamePrefNoInst.transform.parent);
                obj.SetActive(true);
                // A match in os.downloads means this game is in progress, so a progress row with a
                // cancel button is shown instead of a download button.
                int ind = os.downloads.FindIndex(x => x.wrp == wrp.appwrp);
                if (ind != -1)
                {
                    obj.transform.GetChild(1).gameObject.SetActive(true);
                    obj.transform.GetChild(1).GetChild(0).GetComponent<label>().OnClick.AddListener(() =>
                    {
                        os.CancelDownload(wrp.appwrp);
                    });
                    var prgTx = obj.transform.GetChild(1).GetChild(2).GetComponent<Text>();
                    var prgIm = obj.transform.GetChild(1).GetChild(1).GetChild(0).GetComponent<Image>();
                    // The callback returns true to stop polling, which happens once the row is
                    // destroyed or hidden. When the download leaves the queue, the page is
                    // reloaded to show the new state. For example, progress 0.25 of a 40 Gb game
                    // shows "10Gb/40Gb".
                    ld.Updater(() =>
                    {
                        int index = os.downloads.FindIndex(x => x.wrp == wrp.appwrp);
                        if (obj == null || !obj.activeInHierarchy)
                            return true;
                        if (index == -1)
                        {
                            LoadLibraryPage();
                            return true;
                        }
                        prgTx.text = Language.ReadSentence(212) + " " + Math.Round(os.downloads.arr[index].progress * wrp.appwrp.size, 1) + "Gb/" + wrp.appwrp.size + "Gb";
                        prgIm.fillAmount = os.downloads.arr[index].progress;
                        return false;
                    });
                }
                else
                {
                    obj.transform.GetChild(0).gameObject.SetActive(true);
                    obj.transform.GetChild(0).GetChild(1).GetComponent<Text>().text = list.arr[i].hours + Language.ReadSentence(202);
                    obj.transform.GetChild(0).GetChild(0).GetComponent<label>().OnClick.AddListener(() =>
                    {
                        // Space is checked before anything is queued.
                        if (!os.HasSpace(wrp.appwrp.size))
                        {
                            os.PlaySound(PhoneSounds.No);
                            os.NotifyBox(Language.ReadSentence(215));
                            return;
                        }
                        // The account active at click time is captured; the predicate reports
                        // whether it is still the current one. No download is queued without an
                        // account.
                        var compAcc = steam.currAcc;
                        if (compAcc != null)
                        {
                            os.Download(new OSInterface.WaitData(wrp.appwrp, () =>
                            {
                                return compAcc == steam.currAcc;
                            }));
                        }
                        // Reload so the row switches to its progress display.
                        LoadLibraryPage();
                    });
                }
                obj.transform.GetChild(2).GetComponent<Image>().sprite = wrp.sp;
                obj.transform.GetChild(3).GetComponent<Text>().text = Language.ReadSentence(wrp.appwrp.name);
                obj.transform.GetChild(4).GetComponent<Text>().text = Language.ReadSentence(204) + ": " + wrp.appwrp.size + " Gb";
                obj.transform.GetChild(5).GetComponent<Text>().text = Language.ReadSentence(205) + ": " + Language.ReadSentence(wrp.multiplayer ? 207 : 206);
            }
        }
    }

    /// <summary>
    /// Shows either the no-account panel or the account name, owned games and a recently launched
    /// list.
    /// </summary>
    void LoadProfilePage()
    {
        currPage = 2;
        pages[0].gameObject.SetActive(false);
        pages[1].gameObject.SetActive(false);
        pages[2].gameObject.SetActive(true);
        var prof = pages[2];
        if (steam.currAcc == null)
        {
            var lab = prof.Find("profileLabel");
            lab.Find("accYes").gameObject.SetActive(false);
            lab.Find("accNo").gameObject.SetActive(true);
        }
        else
        {
            var lab = prof.Find("profileLabel");
            var yes = lab.Find("accYes");
            yes.gameObject.SetActive(true);
            lab.Find("accNo").gameObject.SetActive(false);
            yes.GetChild(1).GetComponent<Text>().text = steam.currAcc.name;
            var go = yes.Find("gamesLabel");
            for (int i = 2; i < go.childCount; i++)
            {
                Destroy(go.GetChild(i).gameObject);
            }
            // Keeps only the installed disk apps that the current account owns, together with
            // their purchase records and hours.
            var ds = os.ReadDiskApps();
            var legalApps = new List<SteamShop.SteamApp>();
            for (int i = 0; i < ds.Length; i++)
            {
                var r = steam.IsLegalSteamApp(ds[i].app);
                if (r.yes) legalApps.Add(r.sa);
            }
            var acc = steam.currAcc;
            go.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(193) + " " + acc.buyedApps.Count;
            // The count label shows every purchase, but at most the first 4 are drawn, spaced 44
            // units apart.
            int maxGames = Mathf.Min(acc.buyedApps.Count, 4);
            var pref = go.GetChild(1).gameObject;
            float offsGa = 44;
            for (int i = 0; i < maxGames; i++)
            {
                var show = UnityEngine.Object.Instantiate(pref, pref.transform.parent);
                show.SetActive(true);
                show.transform.localPosition -= i * new Vector3(0, offsGa, 0);
                show.GetComponent<Image>().sprite = steam.GetWrapper(acc.buyedApps.arr[i].appid).appwrp.sprite;
                show.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(steam.GetWrapper(acc.buyedApps.arr[i].appid).appwrp.name);
            }
            //Last
            go = yes.Find("recentlyLaunched");
            for (int i = 2; i < go.childCount; i++)
            {
                Destroy(go.GetChild(i).gameObject);
            }
            pref = go.GetChild(1).gameObject;

            // Up to two owned installed games are picked at random as recently launched, spaced 93
            // units apart, with hours rounded to one decimal.
            var laund = Utils.randomList(legalApps, Mathf.Min(2, legalApps.Count));
            offsGa = 93;
            for (int i = 0; i < laund.Count; i++)
            {
                var show = UnityEngine.Object.Instantiate(pref, pref.transform.parent);
                show.SetActive(true);
                show.transform.localPosition -= i * new Vector3(0, offsGa, 0);
                show.transform.GetChild(0).GetComponent<Image>().sprite = steam.GetWrapper(laund[i].appid).sp;
                show.transform.GetChild(1).GetComponent<Text>().text = Language.ReadSentence(steam.GetWrapper(laund[i].appid).appwrp.name);
                show.transform.GetChild(2).GetComponent<Text>().text = Math.Round(laund[i].hours, 1) + Language.ReadSentence(202);
            }
        }
    }
}
