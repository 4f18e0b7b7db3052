/*
 * Keeps a list of notifications of four kinds: review, delivery, wish and fine. Each kind is a
 * struct implementing INotify that supplies an icon, header, text, an actual flag and an Open
 * action. Adding one plays a sound, shows and animates the notifier badge when the list goes from
 * empty to non-empty, and trims the list to ten. OnEnable rebuilds the rows and drops entries that
 * are no longer actual. Clicking a row opens its target, removes the entry and updates the badge.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PageNotify : MonoBehaviour
{
    public ColoredSprite[] icos;
    public Transform pivot;
    public Transform pref;
    Ibay main;
    public Transform notifier;
    List<INotify> notifies = new List<INotify>();
    public Text nonotifies;
    public void AddReviewNotify(Review rev)
    {
        var notify = new ReviewNotify(rev, this);
        AddNotify(notify);
    }
    public void AddDeliveryNotify(IbayItem item)
    {
        var notify = new DeliverNotify(item, this);
        AddNotify(notify);
    }
    public void AddWishNotify(SellItem item)
    {
        var notify = new WishNotify(item, this);
        AddNotify(notify);
    }
    public void AddFineNotify(IbayFine fine)
    {
        var notify = new FineNotify(fine, this);
        AddNotify(notify);
    }
    void AddNotify(INotify notif)
    {
        notifies.Add(notif);
        Sing<Phone>.get.PlayShot(PhoneSounds.Notify,0.3f);
        UpdateNotifier();
        AutoClear();
    }
    void AutoClear()
    {
        // Oldest entries go first: the eleventh add removes index 0.
        while (notifies.Count > 10)
        {
            notifies.RemoveAt(0);
        }
    }
    void UpdateNotifier()
    {
        // Acts only when the badge's visibility has to change. Showing it plays a 0.2-second scale
        // pop driven by the DataShower curve.
        bool shouldb = notifies.Count > 0;
        if (shouldb != notifier.gameObject.activeInHierarchy)
        {
            notifier.gameObject.SetActive(shouldb);
            if(shouldb)
            {
                // UpdateNotifier can run before Start, so Init is called here to make sure animer
                // is set.
                Init();
                var curve = Sing<DataShower>.get.curve;
                animer.Animate(notifier.gameObject, (x, t, h) => { notifier.transform.localScale = new Vector2(1, 1) * curve.Evaluate(t); }, 0.2f);
            }
        }
    }

    void Awake()
    {
        main = GetComponentInParent<Ibay>();
    }

    void LoadNotifies()
    {
        Utils.Edit(pivot, (x, y) => Destroy(x.gameObject));
        nonotifies.gameObject.SetActive(notifies.Count <= 0);
        for (int i = 0; i < notifies.Count; i++)
        {
         
            var notif = notifies[i];
            // After RemoveAt, i is decremented so the next entry, which has shifted into this
            // index, is not skipped.
            if(!notif.actual)
            {
                notifies.RemoveAt(i);
                i--;
                continue;
            }
            var obj = Instantiate(pref.gameObject, pivot);
            obj.SetActive(true);
            obj.transform.GetChild(0).GetComponent<Text>().text = notif.header;
            var img = obj.transform.GetChild(0).GetChild(0).GetComponent<Image>();
            img.sprite = notif.ico.sprite;
            img.color = notif.ico.color;
            obj.transform.GetChild(1).GetComponent<Text>().text = notif.text;
            obj.GetComponent<label>().OnClick.AddListener(() =>
            {
                // The entry is removed from the list and its row destroyed right after its target
                // opens; the badge hides once the list is empty.
                notif.Open();
                notifies.Remove(notif);
                Destroy(obj);
                UpdateNotifier();
            });
        }
    }
    private void OnEnable()
    {
        LoadNotifies();
        UpdateNotifier();
    }
    bool inited = false;
    UIAnimer animer;
    /// <summary>
    /// Lazy and idempotent; it registers the notifier with the Ibay UIAnimer once.
    /// </summary>
    void Init()
    {
        if (inited) return;
        main = GetComponentInParent<Ibay>();
        inited = true;
        animer = main.uianimer;
        animer.Register(notifier.gameObject);
    }
    void Start()
    {
        Init();

    }
    public interface INotify
    {
        ColoredSprite ico { get; }
        string text { get; }
        string header { get;  }
        bool actual { get; }
        void Open();
    }
    public struct ReviewNotify : INotify
    {
        public PageNotify page;
        public Review rev;
        public string text { get => Language.ReadSentence(rev.reviewtext, true); }
        /// <summary>
        /// Icon slots are fixed by kind: 0 review, 1 delivery, 2 wish, 3 fine.
        /// </summary>
        public ColoredSprite ico { get=>page.icos[0]; }
        public string header { get => Language.ReadSentence(105, true); }

        public bool actual => true;

        public void Open()
        {
            Ibay ib = Sing<Ibay>.get;
            ib.reviewList.Open();
        }
        public ReviewNotify(Review rev, PageNotify page)
        {
            this.page = page;
            this.rev = rev;
        }
    }
    public struct DeliverNotify : INotify
    {
        PageNotify page;
        IbayItem item;

        public ColoredSprite ico { get => page.icos[1]; }
        public string text { get => item.name; }
        public string header { get => Language.ReadSentence(106, true); }
        /// <summary>
        /// A delivery entry stays listed as long as its item is not null.
        /// </summary>
        public bool actual => item != null;

        public void Open()
        {
            Ibay ib = Sing<Ibay>.get;
            ib.tracking.Open();
        }
        public DeliverNotify(IbayItem item, PageNotify page)
        {
            this.item = item;
            this.page = page;
        }
    }
    public struct FineNotify : INotify
    {
        PageNotify page;
        IbayFine fine;

        public ColoredSprite ico { get => page.icos[3]; }
        public string text { get => Language.ReadSentence(fine.typename, true); }
        public string header { get => Language.ReadSentence(108, true); }
        public bool actual => true;

        public void Open()
        {
            Ibay ib = Sing<Ibay>.get;
            ib.getFines.Open();
        }
        public FineNotify(IbayFine fine, PageNotify page)
        {
            this.page = page;
            this.fine = fine;
        }
    }
    public struct WishNotify : INotify
    {
        PageNotify page;
        SellItem item;
        public ColoredSprite ico { get => page.icos[2]; }
        public string text { get => item.name; }
        public string header { get => Language.ReadSentence(107, true); }
        /// <summary>
        /// A wish entry stays listed only while its item exists and is still reserved.
        /// </summary>
        public bool actual => item!=null && item.reserved;
        public void Open()
        {
            Phone pl = Sing<Phone>.get;
            // Goes to the home screen, switches to the sells tab by invoking its click event, then
            // opens that listing in the advert window.
            pl.GoHomeDirty();
            Ibay ib = Sing<Ibay>.get;
            ib.sells.OnClick.Invoke();
            ib.getAdvert.Open(item);
        }
        public WishNotify(SellItem item, PageNotify page)
        {
            this.page = page;
            this.item = item;
        }
    }

}
