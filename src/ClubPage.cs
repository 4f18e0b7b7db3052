/*
 * Drives a phone screen with two tabs over the player's clubs. The computers tab lists clubs, and
 * a club click opens a paged view of its fully built tables, each with a price slider, status,
 * kick and power toggle. The reviews tab lists clubs, and a club click opens a paged view of that
 * club's reviews and overall rating. Awake wires every button once: the tab buttons call
 * LoadComputersPage or LoadReviewsPage to rebuild a club list, and each club row calls
 * UpdateComputersLabels or UpdateReviewLabels to rebuild the detail rows. Both detail views share
 * currentClub, currentPage and maxPage, so paging acts on whichever club was opened last.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class ClubPage : MonoBehaviour {

    /// <summary>
    /// Colors the price slider's image, sampled at the slider's 0..1 position.
    /// </summary>
    [SerializeField]
    private Gradient tarifColor;
    [Header("COMPUTERS")]
    [SerializeField]
    private Transform computersPivot;
    [SerializeField]
    private GameObject clubPref, computerPref;
    private Text computersPageText;

    [Header("REVIEWS")]
    [SerializeField]
    private Transform reviewsPivot;
    [SerializeField]
    private Transform lowpanelsPivot;
    [SerializeField]
    private GameObject reviewClubPref, reviewPref;
    private Text reviewsPageText;

    label[] lowPanels;
    Transform[] pivots;
    GlobalLoader loader;

    [SerializeField]
    private Text[] posnegReviews;
    [SerializeField]
    Sprite[] smile;
    [SerializeField]
    private Image smileImage;
    [SerializeField]
    private Transform rater;
    [SerializeField]
    private Sprite[] lockSprites;
    [SerializeField]
    GameObject notifier;
    Phone ph;
    Text notifTx;
    Action<bool> notifAct;
    /// <summary>
    /// Zero-based page of whichever detail view is showing; the Update methods clamp it into
    /// 0..maxPage.
    /// </summary>
    int currentPage;
    int maxPage;
    MyClub currentClub;

    private void Awake()
    {
        ph = Sing<Phone>.get;
        pivots = new Transform[] { computersPivot, reviewsPivot };
        var acts = new System.Action[] {
            LoadComputersPage, LoadReviewsPage
        };
        // Each child of lowpanelsPivot is one tab: its label plus the Image on its first child.
        // Tab i runs acts[i], so the first tab is computers and the second is reviews.
        var lbs = new (label lb, Image img)[lowpanelsPivot.transform.childCount];
        lowPanels = new label[lbs.Length];
        for (int i = 0; i < lbs.Length; i++)
        {
            lbs[i] = (lowpanelsPivot.transform.GetChild(i).GetComponent<label>(), lowpanelsPivot.transform.GetChild(i).GetChild(0).GetComponent<Image>());
            lowPanels[i] = lbs[i].lb;
        }
        // Read before any highlight is applied, so this is the idle color that every tab is reset
        // to.
        Color stColor = lbs[0].img.color;
        for (int i = 0; i < lbs.Length; i++)
        {
            int index = i;
            lbs[index].lb.OnClick.AddListener(() =>
            {
                // Resets every tab, then highlights only the clicked one with a fixed blue.
                Utils.Modify(lbs, x => x.img.color = stColor);
                lbs[index].img.color = new Color(0, 0.2f, 0.92f);
                acts[index]();
            });
        }
        loader = Sing<GlobalLoader>.get;
        // In each pivot, child 0 is the club list and child 1 the detail view; back returns from
        // detail to list.
        computersPivot.transform.GetChild(1).Find("back").GetComponent<label>().OnClick.AddListener(() =>
        {
            ph.PlayShot(PhoneSounds.CloseWindow);
            computersPivot.GetChild(1).gameObject.SetActive(false);
            computersPivot.GetChild(0).gameObject.SetActive(true);
        });
        reviewsPivot.transform.GetChild(1).Find("back").GetComponent<label>().OnClick.AddListener(() =>
        {
            ph.PlayShot(PhoneSounds.CloseWindow);
            reviewsPivot.GetChild(1).gameObject.SetActive(false);
            reviewsPivot.GetChild(0).gameObject.SetActive(true);
        });
        reviewsPageText = reviewsPivot.transform.GetChild(1).Find("page").GetComponent<Text>();
        // Child 0 of the page text steps forward and child 1 steps back. There is no bound check
        // here: UpdateReviewLabels clamps currentPage and rewrites this text. With maxPage 1, a
        // forward click on the last page moves currentPage from 1 to 2, and it is clamped back to
        // 1.
        reviewsPageText.transform.GetChild(0).GetComponent<label>().OnClick.AddListener(() =>
        {
            // currentClub is null until a club is opened and again after OnDisable, so paging does
            // nothing then.
            if (currentClub == null) return;
            currentPage++;
            ph.PlayShot(PhoneSounds.Increment);
            reviewsPageText.text = Language.ReadSentence(8860) + (currentPage + 1) + "/" + (maxPage + 1);
            UpdateReviewLabels(currentClub);
        });
        reviewsPageText.transform.GetChild(1).GetComponent<label>().OnClick.AddListener(() =>
        {
            if (currentClub == null) return;
            currentPage--;
            ph.PlayShot(PhoneSounds.Decrement);
            reviewsPageText.text = Language.ReadSentence(8860) + (currentPage + 1) + "/" + (maxPage + 1);
            UpdateReviewLabels(currentClub);
        });
        computersPageText = computersPivot.transform.GetChild(1).Find("page").GetComponent<Text>();
        computersPageText.transform.GetChild(0).GetComponent<label>().OnClick.AddListener(() =>
        {
            if (currentClub == null) return;
            currentPage++;
            ph.PlayShot(PhoneSounds.Increment);
            computersPageText.text = Language.ReadSentence(8860) + (currentPage + 1) + "/" + (maxPage + 1);
            UpdateComputersLabels(currentClub);
        });
        // Same as forward paging, but the label is written after the redraw, which has already
        // clamped currentPage.
        computersPageText.transform.GetChild(1).GetComponent<label>().OnClick.AddListener(() =>
        {
            if (currentClub == null) return;
            currentPage--;
            ph.PlayShot(PhoneSounds.Decrement);
            UpdateComputersLabels(currentClub);
            computersPageText.text = Language.ReadSentence(8860) + (currentPage + 1) + "/" + (maxPage + 1);
        });
        notifier.transform.GetChild(0).Find("no").GetComponent<label>().OnClick.AddListener(() =>
        {
            ph.PlayShot(PhoneSounds.OpenWindow);
            notifAct?.Invoke(false);
            ph.ShutDown(notifier);
            notifAct = null;
        });
        notifier.transform.GetChild(0).Find("yes").GetComponent<label>().OnClick.AddListener(() =>
        {
            ph.PlayShot(PhoneSounds.OpenWindow);
            notifAct?.Invoke(true);
            ph.ShutDown(notifier);
            notifAct = null;
        });
        notifTx = notifier.transform.GetChild(0).Find("text").GetComponent<Text>();
    }

    /// <summary>
    /// Replaces any callback still pending, so only the latest onEnd receives the answer.
    /// </summary>
    void OpenNotifier(string text, Action<bool> onEnd)
    {
        notifAct = onEnd;
        notifTx.text = text;
        ph.ShowUp(notifier);
    }

    /// <summary>
    /// Which tab is built: -1 none, 0 computers, 1 reviews. Clicking the tab already shown doesn't
    /// rebuild it.
    /// </summary>
    int opened = -1;

    void LoadComputersPage()
    {
        if (opened == 0) return;
        opened = 0;
        // currentPage is shared with the reviews view, so it restarts at the first page.
        currentPage = 0;
        Utils.Modify(pivots, x => x.gameObject.SetActive(false));
        computersPivot.gameObject.SetActive(true);
        computersPivot.transform.GetChild(0).gameObject.SetActive(true);
        computersPivot.transform.GetChild(1).gameObject.SetActive(false);
        Transform parnt = clubPref.transform.parent;
        // Child 0 stays. Destroy only takes effect at the end of the frame, so childCount doesn't
        // shrink while this loop runs.
        for (int i = 1; i < parnt.childCount; i++)
        {
            Destroy(parnt.GetChild(i).gameObject);
        }
        MyClub[] clubs = MyClub.GetClubs();
        for (int i = 0; i < clubs.Length; i++)
        {
            int index = i;
            GameObject pref = Instantiate(clubPref, parnt);
            pref.SetActive(true);
            pref.transform.GetChild(0).GetComponent<Text>().text = clubs[i].clubName;
            Image lockImg = pref.transform.GetChild(2).GetComponent<Image>();
            // lockSprites[1] marks an open club and lockSprites[0] a closed one.
            lockImg.sprite = lockSprites[clubs[index].open ? 1 : 0];
            pref.transform.GetChild(2).GetComponent<label>().OnClick.AddListener(() =>
            {
                MyClub clb = clubs[index];
                // Closing an open club first asks for confirmation and toggles only on yes;
                // opening a closed club happens at once.
                if (clb.open) { 
                    OpenNotifier(Language.ReadSentence(4102, true), zx =>
                    {
                        if (!zx) return;
                        clb.OpenClub(!clb.open);
                        lockImg.sprite = lockSprites[clb.open ? 1 : 0];
                    });
                }
                else
                {
                    clb.OpenClub(!clb.open);
                    lockImg.sprite = lockSprites[clb.open ? 1 : 0];
                }
            });
            pref.GetComponent<label>().OnClick.AddListener(() =>
            {
                ph.PlayShot(PhoneSounds.OpenWindow);
                computersPivot.transform.GetChild(0).gameObject.SetActive(false);
                computersPivot.transform.GetChild(1).gameObject.SetActive(true);
                UpdateComputersLabels(clubs[index]);
            });
        }
    }

    /// <summary>
    /// Rows per page in both detail views.
    /// </summary>
    int elementsPerPage = 3;

    /// <summary>
    /// Holds the unsubscribe for the club whose change event is attached. It starts as an empty
    /// delegate, so it can always be called.
    /// </summary>
    Action destroyPreviousEvent = StreetWalker.emptyDelegate;

    private void OnDisable()
    {
        // Detaches from the last club and clears currentClub, so paging clicks are ignored until a
        // club is opened again.
        destroyPreviousEvent();
        destroyPreviousEvent = StreetWalker.emptyDelegate;
        currentClub = null;
    }

    private void OnClubChanged()
    {
        // Redraws only while the computers detail view is visible; changes made while another view
        // shows appear once the club is reopened.
        if (!computersPivot.GetChild(1).gameObject.activeInHierarchy) return;
        if (currentClub != null)
        {
            UpdateComputersLabels(currentClub);
        }
    }

    /// <summary>
    /// Pairs each shown row's earnings text with its table. Cleared and refilled on every redraw,
    /// and read by FixedUpdate.
    /// </summary>
    List<(Text txt, ComputerTable tbl)> collectMoneyUpdaters = new List<(Text txt, ComputerTable tbl)>();

    void UpdateComputersLabels(MyClub club)
    {
        currentClub = club;
        // Detaches from the club opened before, then keeps a lambda that detaches from this one.
        // OnDisable calls it to detach from the last club opened.
        destroyPreviousEvent();
        destroyPreviousEvent = () => club.onClubItemChanged -= OnClubChanged;
        club.onClubItemChanged += OnClubChanged;
        collectMoneyUpdaters.Clear();
        // Only fully built tables are listed, and row numbers count within this filtered list.
        ComputerTable[] tables = club.tables.Where(x => x.completelyBuilded).ToArray();
        // Integer division truncates. 7 tables give 6/3 = 2, which is three pages. 0 tables give
        // -1/3 = 0, so the label reads 1/1 and no rows are drawn.
        maxPage = (tables.Length - 1) / elementsPerPage;
        currentPage = Mathf.Min(currentPage, maxPage);
        currentPage = Mathf.Max(currentPage, 0);
        computersPageText.text = Language.ReadSentence(8860) + (currentPage + 1) + "/" + (maxPage + 1);
        Transform parntComp = computerPref.transform.parent;
        for (int i = 1; i < parntComp.childCount; i++)
        {
            Destroy(parntComp.GetChild(i).gameObject);
        }
        // With 7 tables on page index 2 this is min(9, 7) = 7, so only table index 6 is drawn.
        int upper = Mathf.Min((currentPage + 1) * elementsPerPage, tables.Length);
        for (int ti = currentPage * elementsPerPage; ti < upper; ti++)
        {
            ComputerTable table = tables[ti];
            GameObject pref = Instantiate(computerPref, parntComp);
            pref.SetActive(true);
            pref.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(1704) + (ti + 1);
            Transform tarifTra = pref.transform.Find("tarif");
            Text tarifText = tarifTra.GetChild(1).GetComponent<Text>();
            Image tarifImage = tarifTra.GetChild(0).GetComponent<Image>();
            FloatingBar floatBar = pref.transform.Find("tarif").GetComponent<FloatingBar>();
            floatBar.onChange.AddListener(x =>
            {
                // Maps the slider's 0..1 to 80%..120% of the recommended price, rounded. With 100
                // recommended, 0.5 gives 100 and 1 gives 120.
                table.price = Mathf.RoundToInt(Mathf.Lerp(table.recommendedPrice * 0.8f, table.recommendedPrice * 1.2f, x));
                tarifText.text = Language.ReadSentence(1705) + "\n" + table.price + Money.currency + "/h.";
                tarifImage.color = tarifColor.Evaluate(x);
            });
            // Sets the slider from the current price. InverseLerp clamps, so a price outside the
            // 80%..120% band shows at one end.
            floatBar.SetProgress(Mathf.InverseLerp(table.recommendedPrice * 0.8f, table.recommendedPrice * 1.2f, table.price));
            pref.transform.Find("status").GetComponent<Text>().text = Language.ReadSentence(1706) + Language.ReadSentence(table.used ? 1708 : 1707);
            Text collMony = pref.transform.Find("collmoney").GetComponent<Text>();
            collectMoneyUpdaters.Add((collMony, table));
            pref.transform.Find("kick").GetComponent<label>().OnClick.AddListener(() =>
            {
                table.BanishPlayer();
                // Redraws the whole page so the kicked table's status text is refreshed.
                UpdateComputersLabels(club);
            });
            label disableLab = pref.transform.Find("disable").GetComponent<label>();
            Text disableText = disableLab.transform.GetChild(0).GetComponent<Text>();
            // Shows red with one caption while the table's pc runs and green with another while it
            // doesn't. Called once for the initial state and again after each toggle.
            Action labActive = () => 
            {
                if (table.pc.runned)
                {
                    disableLab.ChangeMainColor(new Color(0.9f, 0, 0));
                    disableText.text = Language.ReadSentence(8858);
                }
                else
                {
                    disableLab.ChangeMainColor(new Color(0, 0.9f, 0));
                    disableText.text = Language.ReadSentence(8859);
                }
            };
            labActive();
            disableLab.OnClick.AddListener(() =>
            {
                table.pc.runned = !table.pc.runned;
                labActive();
            });
        }
    }
    /// <summary>
    /// Refreshes the earnings text of visible rows every physics step, since no event here signals
    /// a change in earnings.
    /// </summary>
    private void FixedUpdate()
    {
        for (int i = 0; i < collectMoneyUpdaters.Count; i++)
        {
            (Text txt, ComputerTable tbl) = collectMoneyUpdaters[i];
            txt.text = Language.ReadSentence(1709) + tbl.earnedMoney + Money.currency;
        }
    }

    
    /// <summary>
    /// Same paging rules as UpdateComputersLabels, but it adds no change subscription, so reviews
    /// that arrive while shown are not redrawn.
    /// </summary>
    void UpdateReviewLabels(MyClub club)
    {
        currentClub = club;
        Transform parnt = reviewPref.transform.parent;
        var txs = club.reviewsTexts;
        maxPage = (txs.Count - 1) / elementsPerPage;
        currentPage = Mathf.Min(currentPage, maxPage);
        currentPage = Mathf.Max(currentPage, 0);
        int upper = Mathf.Min((currentPage + 1) * elementsPerPage, txs.Count);
        reviewsPageText.text = Language.ReadSentence(8860) + (currentPage + 1) + "/" + (maxPage + 1);
        for (int i = 1; i < parnt.childCount; i++)
        {
            Destroy(parnt.GetChild(i).gameObject);
        }
        for (int i = currentPage * elementsPerPage; i < upper; i++)
        {
            GameObject pref = Instantiate(reviewPref, parnt);
            pref.SetActive(true);
            pref.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(txs[i].senderName);
            pref.transform.GetChild(2).GetComponent<Text>().text = txs[i].date.sData;
            Rater rater = new Rater(pref.transform.GetChild(3));
            // The rating is scaled by 5 for the star widget, so 0.6 shows as 3.
            rater.SetRating(txs[i].rating * 5);
            var str = pref.transform.GetChild(1).GetComponent<Text>();
            // Each word id is translated and followed by a space, so the text ends with a trailing
            // space.
            str.text = new string(txs[i].words.SelectMany(x => Language.ReadSentence(x) + " ").ToArray());
        }

        posnegReviews[0].text = club.positiveRating.ToString();
        posnegReviews[1].text = club.negativeRating.ToString();

        // For overallRating in 0..1 the index runs from 0 to 2: 0.5 gives floor(1.45) = 1, and 1
        // gives floor(2.9) = 2.
        smileImage.sprite = smile[Mathf.FloorToInt(club.overallRating * 2.9f)];
        Rater ra = new Rater(rater);
        ra.SetRating(club.overallRating * 5);
    }

    void LoadReviewsPage()
    {
        if (opened == 1) return;
        currentPage = 0;
        maxPage = 0;
        opened = 1;
        Utils.Modify(pivots, x => x.gameObject.SetActive(false));
        reviewsPivot.gameObject.SetActive(true);
        reviewsPivot.transform.GetChild(0).gameObject.SetActive(true);
        reviewsPivot.transform.GetChild(1).gameObject.SetActive(false);
        var prePar = reviewClubPref.transform.parent;
        for (int i = 1; i < prePar.childCount; i++)
        {
            Destroy(prePar.GetChild(i).gameObject);
        }
        MyClub[] clubs = MyClub.GetClubs();
        for (int i = 0; i < clubs.Length; i++)
        {
            int index = i;
            GameObject pref = Instantiate(reviewClubPref, prePar);
            pref.SetActive(true);
            pref.transform.GetChild(0).GetComponent<Text>().text = clubs[index].clubName;
            // overallRating is used directly as the bar's fill fraction; Image.fillAmount clamps
            // it to 0..1.
            pref.transform.GetChild(1).GetChild(0).GetComponent<Image>().fillAmount = clubs[index].overallRating;
            pref.transform.GetComponent<label>().OnClick.AddListener(() =>
            {
                ph.PlayShot(PhoneSounds.OpenWindow);
                reviewsPivot.transform.GetChild(0).gameObject.SetActive(false);
                reviewsPivot.transform.GetChild(1).gameObject.SetActive(true);
                UpdateReviewLabels(clubs[index]);
            });
        }
    }

    private void OnEnable()
    {
        // Resetting opened lets the simulated click on the first tab pass its guard, so the
        // computers list and tab highlight are rebuilt on every enable.
        opened = -1;
        lowPanels[0].OnClick.Invoke();
    }
}
