/*
 * Shows one of the player's own sell listings in a window where the price can be edited while the
 * listing is still open, and where the listing can be deleted. Open stores the item in curr, locks
 * the left menu, registers TimeTimer with the Ibay timer and draws the window through UpdateLabel.
 * The onexit handler added by Open clears curr and unregisters the timer. Exit and ForceExit both
 * run onexit, reset it to an empty delegate and close the ParentedWindow. The window has three
 * states: 0 is editable, 1 is reserved and shows a ship code and wait time, and 2 is sent.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
public class PF_GetAdvert : MonoBehaviour
{
    Ibay main;
    public label exit;
    ParentedWindow prtWnd;
    Phone pl;
    public RawImage image;
    public Text description;
    public Text _name;
    public Text likes;
    public Text views;
    public label delete;
    public Text stateLabel;

    public GameObject sendingLabel;

    public Text sendcode;

    public Text waittime;

    public event System.Action onexit = delegate { };

    public InputField inpfield;
    public Image editable;
    private SellItem curr;
    void Awake()
    {
        main = Sing<Ibay>.get;
        pl = Sing<Phone>.get;
        prtWnd = new ParentedWindow(transform);

        // main ends up as the Ibay found among the parents, which replaces the singleton value
        // read above.
        main = GetComponentInParent<Ibay>();
        exit.OnClick.AddListener(() =>
        {
            Exit();
            pl.PlayShot(PhoneSounds.CloseWindow);
        });

        // Every non-digit is stripped and the currency suffix is put back, so typing "12a" leaves
        // "12" plus the currency. SetTextWithoutNotify keeps this rewrite from firing the listener
        // again.
        inpfield.onValueChanged.AddListener((x) =>
        {
            Regex reg = new Regex(@"\D");
            string digits = reg.Replace(x, "");
            inpfield.SetTextWithoutNotify(digits + Money.currency);
        });

        inpfield.onEndEdit.AddListener((x) =>
        {
            Regex reg = new Regex(@"\D");
            string digits = reg.Replace(x, "");
            // The price floor is 3. An empty field or a value such as "1" becomes "3" plus the
            // currency, and ReadPrice then reads that clamped text back into curr.price.
            if (digits == "" || int.Parse(digits) < 3) inpfield.SetTextWithoutNotify(3 + Money.currency);
            int curval;
            if (curr != null && (curval = ReadPrice()) != -1)
                curr.price = curval;
        });


        // The listing is removed from Ibay and its texture destroyed before Exit, whose onexit
        // handler then clears curr.
        delete.OnClick.AddListener(() =>
        {
            if (curr == null) return;
            main.RemoveSellItem(curr);
            if (curr.image != null) Destroy(curr.image);
            pl.PlayShot(PhoneSounds.No);
            Exit();
        });
    }
    void SetPrice(int price)
    {
        inpfield.SetTextWithoutNotify(price.ToString() + Money.currency);
    }
    /// <summary>
    /// Returns -1 when the field holds no digits; otherwise it returns the digits parsed as an int.
    /// </summary>
    int ReadPrice()
    {
        Regex reg = new Regex(@"\D");
        string digits = reg.Replace(inpfield.text, "");
        if (string.IsNullOrEmpty(digits)) return -1;
        else return int.Parse(digits);

    }
    void Start()
    {
        // Going home or hiding the phone closes this window without the close sound.
        Sing<Phone>.get.home += () => { ForceExit(); };
        Sing<LeftMenu>.get.OnPhoneHide += ()=> { ForceExit(); };
    }
    /// <summary>
    /// Runs onexit first, so curr is cleared and the timer unregistered before the object is
    /// deactivated directly.
    /// </summary>
    void ForceExit()
    {
        onexit();
        Sing<LeftMenu>.get.Lock(false);
        onexit = delegate { };
        prtWnd.Close();
        gameObject.SetActive(false);
    }
    void Exit()
    {
        Sing<Phone>.get.ShutDown(this.gameObject);
        Sing<LeftMenu>.get.Lock(false);
        onexit();
        onexit = delegate { };
        prtWnd.Close();

    }
    /// <summary>
    /// Holds the state last drawn by UpdateLabel; TimeTimer compares it with GetLabState to spot
    /// changes.
    /// </summary>
    int currlabState = 0;
    /// <summary>
    /// sended is checked before reserved, so an item with both flags set counts as state 2. A null
    /// item gives -1.
    /// </summary>
    int GetLabState()
    {
        if (curr == null) return -1;
        else if (curr.sended) return 2;
        else if (curr.reserved) return 1;
        else return 0;
    }
    void UpdateLabel(SellItem item)
    {
        SetPrice(item.price);
        // One flag each for stateLabel, sendingLabel and the delete button; exactly one of the
        // three is shown.
        bool[] used;
        if (item.sended)
        {
            currlabState = 2;
            used = new bool[] { true, false, false };

            editable.enabled = false;
            inpfield.readOnly = true;
        }
        else if (item.reserved)
        {
            currlabState = 1;
            used = new bool[] { false, true, false };
            editable.enabled = false;
            inpfield.readOnly = true;
            InitTimer();
        }
        else
        {
            currlabState = 0;
            used = new bool[] { false, false, true };
            editable.enabled = true;
            inpfield.readOnly = false;
        }
        stateLabel.gameObject.SetActive(used[0]);
        sendingLabel.SetActive(used[1]);
        delete.gameObject.SetActive(used[2]);

        image.texture = item.image;
        // This local curr hides the field. The item's state index picks both a color from
        // PFSetAdvert.stateColors and sentence 76 plus that index.
        int curr = Utils.tint(item.itmstate);
        description.text = Language.ReadSentence(74, true)+": <color=#"+ColorUtility.ToHtmlStringRGBA(PFSetAdvert.stateColors[curr])+">"+ Language.ReadSentence(76 + curr, true)+"</color>";
        _name.text = item.name;
        views.text = item.views.ToString();
        likes.text = item.likes.ToString();
    }
    /// <summary>
    /// Only the reserved state shows the ship code and the remaining expectationTime.
    /// </summary>
    void InitTimer()
    {
        if (currlabState != 1) return;
        sendcode.text = curr.GetShipCode();
        string time = Utils.FormattedTime((int)curr.expectationTime);
        waittime.text = Language.ReadSentence(101, true)+time;
    }

    /// <summary>
    /// Called by the Ibay timer; its float argument is not read. Once the item is sent, the window
    /// is redrawn and the timer removes itself.
    /// </summary>
    void TimeTimer(float subs)
    {
        if (currlabState != GetLabState())
        {
            UpdateLabel(curr);
        }
        InitTimer(); if (curr.sended)
        {
            UpdateLabel(curr);
            main.UnRegisterTimer(TimeTimer);
        }
    }

    /// <summary>
    /// Open resets onexit first, so callers such as the sells page add their handlers after Open
    /// returns.
    /// </summary>
    public void Open(SellItem item)
    {
        onexit = delegate { };
        Sing<LeftMenu>.get.Lock(true);
        // Moves the window to the end of its siblings so it draws above them.
        transform.SetAsLastSibling();
        this.gameObject.SetActive(true);
        curr = item;
        onexit += () =>
        {
            curr = null;
            main.UnRegisterTimer(TimeTimer);
        };

        main.RegisterTimer(TimeTimer);
        UpdateLabel(item);
    }
}
