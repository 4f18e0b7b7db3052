/*
 * Shows the shopping basket, pays for it and hands the paid items to the shop. UpdateLabel
 * rebuilds the rows from every Ibay item flagged inBasket. When the basket becomes empty,
 * CheckForEmpty hides this window and shows the empty-basket panel instead. The buy button runs a
 * short spinner through the SingleCoroutine. The callback passed with it then re-reads the basket,
 * charges the total through PhoneWallet and, on success, passes the items to main.AddBuyedItems.
 * The ItemsChanged event refreshes the list only while the basket is open.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PF_Basket : MonoBehaviour
{
    Ibay main;
    public Transform emptybasket_pref;
    PF_Basket.EmptyBasket emptybasket;
    public label exit;
    public Text basketText;
    public WaitedBuy buy;
    public GameObject productPref;
    public Transform pivot;
    /// <summary>
    /// A snapshot of the basket items taken by UpdateItems. It is re-read after any change and
    /// before paying.
    /// </summary>
    IbayItem[] basketitems;
    SingleCoroutine buying;
    void Awake()
    {
        main = GetComponentInParent<Ibay>();
        buying = new SingleCoroutine(main);
        emptybasket = PF_Basket.EmptyBasket.Create(emptybasket_pref, main);
        exit.OnClick.AddListener(() =>
        {
            Exit();
            main.PlayShot(PhoneSounds.CloseWindow);
        });
    }

    /// <summary>
    /// The opened flag stops refreshes while the window is closed.
    /// </summary>
    private void Start()
    {
        main.RegisterEvent(Ibay.Event.ItemsChanged, () =>
        {
            if (!opened) return;
            UpdateLabel();
        });
    }

    public event System.Action onexit = () => { };
    bool opened = false;
    void Exit()
    {
        opened = false;
        Sing<Phone>.@get.ShutDown(gameObject);
        onexit();
        onexit = () => { };
    }
    void ExitImmediately()
    {
        opened = false;
        gameObject.SetActive(false);
        onexit();
        onexit = () => { };
    }
    void UpdateText()
    {
        // Shows the count and the summed price. For prices 10 and 25, it shows 2 and 35$.
        basketText.text = $"{Language.ReadSentence(54)}: {basketitems.Length}\n{Language.ReadSentence(55)}: {basketitems.AddVals(x => x.price)}$";
    }
    void UpdateItems()
    {
        basketitems = main.ibayitems.Get().Where(x => x.inBasket).ToArray();
    }
    int getAllPrice
    {
        get => basketitems.AddVals(x => x.price);
    }
    /// <summary>
    /// Rebuilds the whole view. If the basket is empty it stops before creating any rows or wiring
    /// the buy button.
    /// </summary>
    void UpdateLabel()
    {
        UpdateItems();
        if (CheckForEmpty()) return;
        pivot.Edit((x, y) => Object.Destroy(x.gameObject));
        for (int x = 0; x < basketitems.Length; x++)
        {
            IbayItem itm = basketitems[x];
            GameObject obj = Instantiate(productPref, pivot);
            obj.SetActive(true);
            label lab = obj.GetComponent<label>();
            obj.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = itm.image;
            obj.transform.Find("name").GetComponent<Text>().text = itm.name;
            obj.transform.Find("price").GetComponent<Text>().text = $"{itm.price}$";
            // Removing an item clears its flag and destroys only its own row. It then refreshes
            // the totals and switches to the empty panel if this was the last item.
            obj.transform.Find("delete").GetComponent<label>().OnClick.AddListener(() => {
                main.PlayShot(PhoneSounds.No);
                itm.inBasket = false;
                UpdateItems();
                Object.Destroy(obj);
                UpdateText();
                CheckForEmpty();
                main.basket.Update();
            });
            lab.OnClick.AddListener(() =>
            {
                main.descriptor.Open(itm);
                // When the description window closes, the basket is rebuilt to pick up changes
                // made there.
                main.descriptor.onexit += UpdateLabel;
            });
        }
        buy.IdleMode();
        // UpdateLabel runs on every open and every item change. Clearing the listeners first keeps
        // a single buy handler.
        buy.mainbuy.OnClick.RemoveAllListeners();
        buy.mainbuy.OnClick.AddListener(() =>
        {
            buying.StartCoroutine(buyProcess(0.6f), () =>
            {
                buy.mainbuy.Unlock();
                buy.IdleMode();
                // The basket is re-read after the wait, and nothing is charged if it has emptied
                // meanwhile.
                UpdateItems();
                if (basketitems.Length == 0) return;
                // The basket closes and the items are handed over only when the payment succeeds.
                if (Sing<PhoneWallet>.@get.MakePayment(getAllPrice, main.header))
                {
                    main.PlayShot(PhoneSounds.Payment, 0.2f);
                    Exit();
                    main.AddBuyedItems(basketitems);
                }
                else
                {
                    main.PlayShot(PhoneSounds.No);
                }
            });
        });
        UpdateText();
    }
    /// <summary>
    /// Spins the waiter at -360 degrees per second for buytime seconds. At 0.3 seconds the angle is
    /// -108, and with the default buytime it ends near -216.
    /// </summary>
    IEnumerator buyProcess(float buytime = 0.6f)
    {
        buy.mainbuy.Lock();
        buy.WaitMode();
        float timer = 0;
        while (timer < buytime)
        {
            timer += Time.deltaTime;
            buy.SetRotation(-360 * timer);
            yield return null;
        }

        buying.EndCoroutine();
    }
    /// <summary>
    /// Swaps this window for the empty-basket panel when the snapshot holds no items.
    /// </summary>
    bool CheckForEmpty()
    {
        if (basketitems.Length == 0)
        {
            gameObject.SetActive(false);
            emptybasket_pref.transform.SetAsLastSibling();
            emptybasket_pref.gameObject.SetActive(true);
            return true;
        }
        else return false;
    }
    public void Open()
    {
        opened = true;
        gameObject.SetActive(true);
        main.PlayShot(PhoneSounds.OpenWindow);
        onexit = () => { };
        transform.SetAsLastSibling();
        UpdateLabel();
    }
    /// <summary>
    /// Wires the empty panel's close button to shut the panel down. Listeners are cleared first, so
    /// repeated calls to Create leave one handler.
    /// </summary>
    struct EmptyBasket
    {
        Transform main;
        public static EmptyBasket Create(Transform t, Ibay ibay)
        {
            EmptyBasket temp = new EmptyBasket();
            temp.main = t;
            var lab = t.GetChild(0).GetChild(0).GetComponent<label>();
            lab.OnClick.RemoveAllListeners();
            lab.OnClick.AddListener(() =>
            {
                Sing<Phone>.@get.ShutDown(t.gameObject);
                ibay.PlayShot(PhoneSounds.CloseWindow);
            });
            return temp;
        }
    }
}

/// <summary>
/// The buy button's two looks. IdleMode shows the label, and WaitMode shows the spinner with its
/// rotation reset to zero.
/// </summary>
[System.Serializable]
public struct WaitedBuy
{
    public label mainbuy;
    public GameObject labelpivot;
    public RectTransform waiter;
    public void IdleMode()
    {
        labelpivot.SetActive(true);
        waiter.gameObject.SetActive(false);
    }
    public void WaitMode()
    {
        labelpivot.SetActive(false);
        waiter.gameObject.SetActive(true);
        waiter.localEulerAngles = default;
    }
    public void SetRotation(float angle)
    {
        waiter.localEulerAngles = new Vector3(0, 0, angle);
    }
}
