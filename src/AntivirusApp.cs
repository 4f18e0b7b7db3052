/*
 * Drives an in-game antivirus window built from eight page objects found under the first child.
 * Each page is registered with a UIAnimer, and OpenPage switches between them by hiding all pages,
 * showing one, sliding it to its stored rest position and running that page's loader. The loaders
 * fill texts and spawned rows from the Antivirus singleton, the OS disks and this app's
 * AntivirusData on its disk. Initialize must run before OnOpen or any page call, since it builds
 * the caches, prefab references and click listeners they use. Scans run as per-frame delegates
 * through GlobalLoader and end by writing a report.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class AntivirusApp : WindowData
{ 
    /// <summary>
    /// Rest localPosition of each page, captured in Initialize; OpenPage slides a page back to this
    /// entry, so a page must be registered here before it can be opened.
    /// </summary>
    Dictionary<GameObject, Vector3> stlocPoses = new Dictionary<GameObject, Vector3>();

    public Sprite[] securityStates;

    GameObject mainPage, checkPage, verifyPage, safePaymentPage, updatePage, reportsPage, licensePage, buyLicensePage;
    /// <summary>
    /// The eight pages in a fixed order; DisableAll walks this array to hide whichever page is
    /// showing.
    /// </summary>
    GameObject[] cachedobjs;

    Text checkLabel;

    Antivirus antivirus;
    OSInterface os;

    public label licenseButton;

    UIAnimer animer;

    (Sprite, int, int)[] secState;

    GlobalLoader loader;

    /// <summary>
    /// The viruses array seen at the last OnOpen. It is compared by reference, so only a newly
    /// assigned array, not edits to the same array, counts as an update.
    /// </summary>
    string[] lastupdat;

    Text progressText;
    Image progressBar;
    label checkCancelLabel;

    public override void Initialize()
    {
        base.Initialize();
        loader = Sing<GlobalLoader>.get;
        antivirus = Sing<Antivirus>.get;
        os = Sing<OSInterface>.get;
        animer = new UIAnimer(antivirus);

        var trans = transform.GetChild(0);
        mainPage = trans.Find("mainPage").gameObject;
        checkPage = trans.Find("checkPage").gameObject;
        verifyPage = trans.Find("verifyPage").gameObject;
        safePaymentPage = trans.Find("safePaymentPage").gameObject;
        updatePage = trans.Find("updatePage").gameObject;
        reportsPage = trans.Find("reportsPage").gameObject;
        licensePage = trans.Find("licensePage").gameObject;
        buyLicensePage = trans.Find("buyLicensePage").gameObject;

        cachedobjs = new GameObject[] { mainPage, checkPage, verifyPage, safePaymentPage, updatePage, reportsPage, licensePage, buyLicensePage };

        for(int i = 0; i < cachedobjs.Length; i++)
        {
            animer.Register(cachedobjs[i]);
            stlocPoses.Add(cachedobjs[i], cachedobjs[i].transform.localPosition);
        }

        // Each entry pairs a state sprite with two sentence ids read by LoadMainPage. It is
        // indexed by warningId, so securityStates needs at least three sprites.
        secState = new (Sprite, int, int)[]
        {
            (securityStates[0], 247, 254),
            (securityStates[1], 248, 255),
            (securityStates[2], 249, 256)
        };

        // Forward navigation passes up as true, so the page rises from below; back buttons pass
        // false and slide the page down from above.
        mainPage.transform.Find("buy").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(buyLicensePage, LoadBuyLicensePage, true); });
        buyLicensePage.transform.Find("back").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(mainPage, LoadMainPage, false); });

        licLabels = new GameObject[]
        {
            buyLicensePage.transform.Find("low").gameObject,
            buyLicensePage.transform.Find("mid").gameObject,
            buyLicensePage.transform.Find("high").gameObject,
        };
        _buyButtons = new label[licLabels.Length];
        _buyDefColors = new Color[_buyButtons.Length];
        for (int i = 0; i < licLabels.Length; i++)
        {
            _buyButtons[i] = licLabels[i].transform.Find("buy").GetComponent<label>();
            _buyDefColors[i] = _buyButtons[i].GetComponent<Image>().color;

            // Copies the loop variable so each listener keeps its own license index instead of the
            // value i has after the loop.
            int index = i;
            _buyButtons[i].OnClick.AddListener(delegate {
                // With a license already active, the purchase needs confirmation in a select box
                // first; otherwise it buys at once. Both paths refresh the page on success, or
                // play a refusal sound and show a notice when BuyLicense returns false.
                if(antivirus.currentLic.active)
                {
                    os.SelectBox(Language.ReadSentence(240), delegate (bool x)
                    {
                        if (x)
                        {
                            if (antivirus.BuyLicense(index))
                            {
                                LoadBuyLicensePage();
                            }
                            else
                            {
                                os.PlaySound(PhoneSounds.No);
                                os.NotifyBox(Language.ReadSentence(8819));
                            }
                        }
                    });
                }
                else
                {
                    if (antivirus.BuyLicense(index))
                    {
                        LoadBuyLicensePage();
                    }
                    else
                    {
                        os.PlaySound(PhoneSounds.No);
                        os.NotifyBox(Language.ReadSentence(8819));
                    }
                }
            });
        }

        // For each of the three tiers, clones the hidden funcPref row once per Services value,
        // each 21.8 units lower, and shows the check child when that tier's flags include the
        // value. Tier names come from sentences 235 to 237, and service names from 500 upward.
        var services = System.Enum.GetValues(typeof(Antivirus.Services));
        for(int i = 0; i < licLabels.Length; i++)
        {
            licLabels[i].transform.Find("name").GetComponent<Text>().text = Language.ReadSentence(235 + i);
            var pref = licLabels[i].transform.Find("funcPref");
            for(int j = 0; j < services.Length; j++)
            {
                var spawned = Instantiate(pref, pref.transform.parent);
                spawned.transform.localPosition -= j * new Vector3(0f, 21.8f, 0f);
                spawned.gameObject.SetActive(true);
                
                spawned.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(500 + j);
                spawned.transform.GetChild(1).gameObject.SetActive((Antivirus.licenses[i].services).HasFlag((Antivirus.Services)services.GetValue(j)));
            }
        }

        licenseButton.OnClick.AddListener(delegate { OpenPage(licensePage, LoadLicensePage, true); });
        licensePage.transform.Find("back").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(mainPage, LoadMainPage, false); });
        // licStartChildCount records the children present before any rows are spawned, so
        // LoadLicensePage destroys only the rows it added.
        licFuncPref = licensePage.transform.Find("funcPref").gameObject;
        licStartChildCount = licensePage.transform.childCount;

        safePaymentPage.transform.Find("back").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(mainPage, LoadMainPage, false); });

        mainlabels.Add(mainPage.transform.Find("reports").GetComponent<label>());
        mainPage.transform.Find("reports").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(reportsPage, LoadReportsPage, true); });

        mainlabels.Add(mainPage.transform.Find("safePayments").GetComponent<label>());
        mainPage.transform.Find("safePayments").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(safePaymentPage, LoadSafePaymentPage, true); });

        mainlabels.Add(mainPage.transform.Find("updating").GetComponent<label>());
        mainPage.transform.Find("updating").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(updatePage, LoadUpdatePage, true); });

        // Flips safePayments in this app's data on the disk that holds the app, then refreshes the
        // button text; nothing happens if no disk holds the app.
        safePaymentPage.transform.Find("enable").GetComponent<label>().OnClick.AddListener(delegate {
            var disk = os.FindDiskByApp(wnd.bindApp);
            if (disk == null) return;
            disk.EditAppData<AntivirusData>(wnd.bindApp, x =>
            {
                x.safePayments = !x.safePayments;
                return x;
            });
            LoadSafePaymentPage();
        });
        
        updatePage.transform.Find("back").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(mainPage, LoadMainPage, false); });

        // A one-element array shared by both scan buttons, the cancel button and the scan
        // delegate, so a cancel click reaches the running updater; StartScan clears it at each
        // start.
        var cancelled = new bool[1];

        mainlabels.Add(mainPage.transform.Find("checking").GetComponent<label>());
        mainPage.transform.Find("checking").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(verifyPage, LoadVerifyPage, true); });

        verifyPage.transform.Find("back").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(mainPage, LoadMainPage, false); });
        // OpenPage runs LoadCheckPage, resetting the check page, before the scan begins.
        verifyPage.transform.Find("fast").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(checkPage, LoadCheckPage, true); StartScan(false, cancelled); });
        verifyPage.transform.Find("total").GetComponent<label>().OnClick.AddListener(delegate { OpenPage(checkPage, LoadCheckPage, true); StartScan(true, cancelled); });

        checkCancelLabel = checkPage.transform.Find("cancel").GetComponent<label>();
        checkCancelLabel.OnClick.AddListener(delegate { cancelled[0] = true; OpenPage(mainPage, LoadMainPage, false); });

        progressBar = checkPage.transform.Find("progressBar").GetChild(0).GetComponent<Image>();
        progressText = checkPage.transform.Find("progressText").GetComponent<Text>();

        reportsPage.transform.Find("back").transform.GetComponent<label>().OnClick.AddListener(delegate { OpenPage(mainPage, LoadMainPage, false); });

        stRepChilds = reportsPage.transform.childCount;
        reportPref = reportsPage.transform.Find("reportPref").gameObject;

        checkLabel = checkPage.transform.Find("label").GetComponent<Text>();
    }

    public override void OnOpen()
    {
        base.OnOpen();
        // On the first open lastupdat is null, so a report is added as long as viruses is set. The
        // report list is capped at nine entries, dropping the oldest.
        if (lastupdat != antivirus.viruses)
        {
            var disk = os.FindDiskByApp(wnd.bindApp);
            disk.EditAppData<AntivirusData>(wnd.bindApp, x =>
            {
                x.reports.Add(new AntivirusData.Report() { typename = 270, name = Language.ReadSentence(271), data = Sing<DayCycle>.get.sData });
                if (x.reports.Count > 9)
                {
                    x.reports.RemoveAt(0);
                }
                return x;
            });
        }
        lastupdat = antivirus.viruses;
        OpenPage(mainPage, LoadMainPage, true);
    }

    public override void OnRollup(bool state)
    {
        // When the window is restored (state false), the main page is opened fresh.
        base.OnRollup(state);
        if (!state)
        {
            OpenPage(mainPage, LoadMainPage, true);
        }
    }

    /// <summary>
    /// A full scan lasts 9 seconds and a fast one 3. The delegate runs each frame until it returns
    /// true. It stops with a notice once cancelled or once the progress bar is no longer active in
    /// the hierarchy, so leaving the check page or hiding the window ends the scan.
    /// </summary>
    void StartScan(bool full, bool[] cancelled)
    {
        var time = full ? 9f : 3f;
        var timer = 0f;

        cancelled[0] = false;

        loader.Updater(delegate () {
            if(cancelled[0] || !progressBar.gameObject.activeInHierarchy)
            {
                os.NotifyBox(Language.ReadSentence(259));
                return true;
            }
            progressBar.fillAmount = timer / time;
            progressText.text = Language.ReadSentence(260) + " " + Utils.random(antivirus.viruses);

            if(timer > time)
            {
                if (os.disks == null) return true;
                // Average virusCoeff over all disks. For example, disks at 0.7 and 0.5 give 0.6: a
                // fast scan sees more than 0.56 and only asks for a full check, writing report
                // type 269 and leaving the coefficients unchanged.
                var coeff = os.disks.AddVals(x => x.virusCoeff) / os.disks.Length; 
                var typename = 268; //none report
                if (coeff > 0.56f && !full) //need full check
                {
                    progressText.text = Language.ReadSentence(266);
                    typename = 269;
                }
                else
                {
                    if (coeff < 0.05f) //none viruses
                    {
                        progressText.text = Language.ReadSentence(265);
                    }
                    else
                    {
                        string[] warnings = new string[3];
                        // The first count grows with coeff: at 0.6 the range is 281 to 300.
                        // warningId picks how many of the three cumulative phrases appear; at 0.6
                        // it is 1.
                        warnings[0] = $"{Language.ReadSentence(261)} {Random.Range((int)(100f + 100f * coeff / 0.33f), (int)(120f + 100f * coeff / 0.33f))} {Language.ReadSentence(262)}";
                        warnings[1] = $"{warnings[0]} {Random.Range(5, 12)} {Language.ReadSentence(263)}";
                        warnings[2] = $"{warnings[1]} {Random.Range(10, 35)} {Language.ReadSentence(264)}";
                        progressText.text = warnings[warningId];
                    }

                    // Reached by every full scan and by fast scans at or below 0.56, clearing all
                    // disks. warningId is then near zero, so the sprite set below shows the first
                    // state; after a requested full check it still reflects the current average.
                    os.disks.Modify(x =>
                    {
                        x.virusCoeff = 0f;
                    });
                }
                var disk = os.FindDiskByApp(wnd.bindApp);
                disk.EditAppData<AntivirusData>(wnd.bindApp, x =>
                {
                    // Every finished scan is logged as type 267, named by the outcome sentence
                    // (268 for none, 269 for a full check needed), and uses the same nine-entry
                    // cap.
                    x.reports.Add(new AntivirusData.Report() { typename = 267, data = Sing<DayCycle>.get.sData, name = Language.ReadSentence(typename) });
                    if (x.reports.Count > 9)
                    {
                        x.reports.RemoveAt(0);
                    }
                    return x;
                });
                checkLabel.text = Language.ReadSentence(277);
                // Turns the cancel button grey and relabels it as a finish button. LoadCheckPage
                // restores its colour and label for the next scan.
                checkCancelLabel.ChangeMainColor(new Color(0.65f, 0.65f, 0.65f));
                checkCancelLabel.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(226);
                checkPage.transform.Find("compState").transform.GetComponent<Image>().sprite = secState[warningId].Item1;
                return true;
            }
            else
            {
                timer += Time.deltaTime;
                return false;
            }
        });
    }

    void OpenPage(GameObject page, System.Action act, bool up)
    {
        DisableAll();
        page.SetActive(true);
        // The page starts 30 units below its current position when up is true and above it
        // otherwise, then eases to the rest position over 0.4 seconds. LerpUnclamped lets
        // gravityCurve overshoot. The loader act runs right after the animation is started.
        var stpos = page.transform.localPosition + new Vector3(0f, (up ? -1f : 1f) * 30f, 0f);
        animer.Animate(page, delegate (RectTransform[] x, float y, bool z) 
            {
                page.transform.localPosition = Vector3.LerpUnclamped(stpos, stlocPoses[page], gravityCurve.Evaluate(y));
            }, 0.4f, null, true);
        act();
    }

    void LoadCheckPage()
    {
        checkLabel.text = Language.ReadSentence(222);
        checkPage.transform.Find("compState").transform.GetComponent<Image>().sprite = secState[warningId].Item1;
        checkCancelLabel.SetEarliestColor();
        checkCancelLabel.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(199);
    }

    void LoadReportsPage()
    {
        // Removes rows spawned by earlier loads. Destroy is deferred to the end of the frame, so
        // childCount does not shrink while this loop runs.
        for(int i = stRepChilds; i < reportsPage.transform.childCount; i++)
        {
            Destroy(reportsPage.transform.GetChild(i).gameObject);
        }
        var disk = os.FindDiskByApp(wnd.bindApp);
        // EditAppData is used only to read here and returns x unchanged. Reports are listed newest
        // first, each row 24.3 units below the last.
        disk.EditAppData<AntivirusData>(wnd.bindApp, x =>
        {
            var cnt = 0;
            for(int i = x.reports.Count - 1; i >= 0; i--)
            {
                var spawned = Instantiate(reportPref, reportPref.transform.parent);
                spawned.transform.localPosition -= cnt * new Vector3(0f, 24.3f, 0f);
                spawned.SetActive(true);
                var report = x.reports[i];
                spawned.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(report.typename) + ": " + report.name;
                spawned.transform.GetChild(1).GetComponent<Text>().text = report.data.sData;
                cnt++;
            }

            return x;
        });
    }

    void LoadVerifyPage()
    {
    }

    GameObject[] licLabels;
    label[] _buyButtons;
    Color[] _buyDefColors;
    void LoadBuyLicensePage()
    {
        for(int i = 0; i < _buyButtons.Length; i++)
        {
            // The tier whose name matches the active license is greyed, relabeled and locked.
            // Every other tier shows its price and is unlocked with its original colour.
            if(antivirus.currentLic.active && antivirus.currentLic.name == Antivirus.licenses[i].name)
            {
                _buyButtons[i].ChangeMainColor(Color.white * 0.54f);
                _buyButtons[i].transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(208);
                _buyButtons[i].Lock();
            }
            else
            {
                _buyButtons[i].ChangeMainColor(_buyDefColors[i]);
                _buyButtons[i].transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(144) + $" ({Antivirus.licenses[i].price}{Money.currency})";
                _buyButtons[i].Unlock();
            }
        }
    }

    List<label> mainlabels = new List<label>();

    /// <summary>
    /// Maps the average virusCoeff to a secState index: averages up to about 0.33 give 0, up to
    /// about 0.67 give 1, and up to about 1.01 give 2. A null disk array gives 0.
    /// </summary>
    int warningId
    {
        get
        {
            if (os.disks == null) return 0;
            var coeff = os.disks.AddVals(x => x.virusCoeff) / os.disks.Length;
            var id = Mathf.CeilToInt((coeff + 0.01f) / 0.34f) - 1;
            return id;
        }
    }

    void DisableAll()
    {
        // Only pages that are currently active are switched off.
        cachedobjs.Modify(x =>
        {
            if(x.activeSelf) x.SetActive(false);
        });
    }

    void LoadMainPage()
    {
        // Without an active license, the four feature labels (reports, safe payments, updating,
        // checking) are greyed and locked. The buy and license buttons are not in mainlabels, so
        // they stay usable.
        if(!antivirus.currentLic.active)
        {
            mainlabels.Modify(x =>
            {
                x.ChangeMainColor(new Color(0.7f, 0.7f, 0.7f));
                x.Lock();
            });
        }
        else
        {
            mainlabels.Modify(x =>
            {
                x.SetEarliestColor();
                x.Unlock();
            });
        }
        var id = warningId;
        mainPage.transform.Find("compState").transform.GetComponent<Image>().sprite = secState[id].Item1;
        mainPage.transform.Find("compStateText").transform.GetComponent<Text>().text = Language.ReadSentence(secState[id].Item2);
        // Builds the status text from sentences 250 to 253. An active license adds its remaining
        // days; otherwise the line is shown in red.
        mainPage.transform.Find("compStateText2").transform.GetComponent<Text>().text =
            Language.ReadSentence(250) + Language.ReadSentence(secState[id].Item3) + "\n"
            + Language.ReadSentence(251) + "\n" + Language.ReadSentence(252) + "\n" + Language.ReadSentence(253) +
            (antivirus.currentLic.active ? (Language.ReadSentence(257) + " " + antivirus.currentLic.remainDays + " " + Language.ReadSentence(242)) : ("<color=red>" + Language.ReadSentence(258) + "</color>"));
    }

    void LoadLicensePage()
    {
        // Clears rows spawned by the previous load, then lists each service with a check when the
        // active license's flags include it, 23.2 units apart.
        for (int i = licStartChildCount; i < licensePage.transform.childCount; i++)
        {
            Destroy(licensePage.transform.GetChild(i).gameObject);
        }
        var lbl = licensePage.transform.Find("label").GetComponent<Text>();
        if (!antivirus.currentLic.active)
        {
            lbl.text = Language.ReadSentence(241);
        }
        else
        {
            lbl.text = Language.ReadSentence(233) + " (" + Language.ReadSentence(antivirus.currentLic.name) + ") ~" + antivirus.currentLic.remainDays + " " + Language.ReadSentence(242);
            var services = System.Enum.GetValues(typeof(Antivirus.Services));
            for(int i = 0; i < services.Length; i++)
            {
                var spawned = Instantiate(licFuncPref, licFuncPref.transform.parent);
                spawned.SetActive(true);
                spawned.transform.localPosition -= i * new Vector3(0f, 23.2f, 0f);
                spawned.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(500 + i);
                spawned.transform.GetChild(1).gameObject.SetActive((antivirus.currentLic.services).HasFlag((Antivirus.Services)services.GetValue(i)));
            }
        }
    }

    void LoadUpdatePage()
    {
        var str = string.Empty;
        // A header with the virus count, followed by one line for each virus name.
        str += Language.ReadSentence(245) + " (" + antivirus.viruses.Length + ")";
        for (int i = 0; i < antivirus.viruses.Length; i++)
        {
            str+= "\n" + Language.ReadSentence(246) + antivirus.viruses[i];
        }
        updatePage.transform.GetChild(0).GetComponent<Text>().text = str;
    }

    void LoadSafePaymentPage()
    {
        var disk = os.FindDiskByApp(wnd.bindApp);
        if (disk == null)
        {
            return;
        }
        bool enab = false;
        // Reads the flag through EditAppData, returning x unchanged; the button shows sentence
        // 8812 when enabled and 8811 otherwise.
        disk.EditAppData<AntivirusData>(wnd.bindApp, x =>
        {
            enab = x.safePayments;
            return x;
        });
        var enableBtn = safePaymentPage.transform.Find("enable");
        enableBtn.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(enab ? 8812 : 8811);
    }

    GameObject reportPref;
    int stRepChilds;

    #region License page
    /// <summary>
    /// Maps animation progress to the interpolation factor in OpenPage.
    /// </summary>
    public AnimationCurve gravityCurve;
    GameObject licFuncPref;
    int licStartChildCount;
    #endregion
}
