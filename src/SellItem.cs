/*
 * Runs one of the player's listings through a cycle of timers registered with Ibay. While the
 * listing is for sale, WatchTimer adds views and likes and may roll a buyer; that reserves the
 * listing with a ship code from a shared static pool and starts ExpectTimer. Sending a matching
 * item in time switches to SendTimer, whose expiry applies fines, posts a review, updates the
 * rating and pays out. If ExpectTimer runs out first, the player is fined and the listing goes
 * back on sale.
 */
using System.Collections.Generic;
using UnityEngine;

public class SellItem {
    private Ibay ibay;
    public string name => solder.GetName();
    public int likes;
    public int views;
    public int price;
    public bool reserved { get; private set; }
    public bool sended { get; private set; }
    public Item item;
    public ItemState itmstate;
    public int category;
    private IbaySold solder;
    public Texture2D image;
    private int clientName;
    private float arrivalSeconds;
    public bool onWay => arrivalSeconds > 0;

    public float durabilityMatch { get; private set; }

    private string shipCode = "";

    public const string symbols = "ABCDFG123467";
    private static Queue<string> codes = new Queue<string>();
    public float durab;

    /// <summary>
    /// Fills the code pool with up to 100 five-character codes. Each pass adds 830 to the last
    /// digit of a counter in base symbols.Length minus 1, carries any overflow leftwards, and maps
    /// each digit to a symbol.
    /// </summary>
    static SellItem() {
        char[] alph = symbols.ToCharArray();
        int[] variable = new int[5]; // result size
        for (int i = 0; i < 100; i++) {
            int j = variable.Length - 1;
            variable[j] += 830;
            while (!(variable[j] < alph.Length - 1)) {
                int tmp = variable[j];
                variable[j] = variable[j] % (alph.Length - 1);
                j--;
                variable[j] += tmp / (alph.Length - 1);
                if (j < 0) return;
            }
            char[] result = new char[variable.Length];
            Utils.Modify(result, (x, y) => { result[y] = alph[variable[y]]; });
            codes.Enqueue(new string(result));
        }
    }

    public string GetShipCode() {
        return shipCode;
    }

    private void SetShipCode() {
        // A code already held is kept. Dequeue throws if the pool is empty.
        if (shipCode.Length > 2) return;
        shipCode = codes.Dequeue();
    }

    private void ResetShipCode() {
        if (shipCode.Length < 2) return;
        codes.Enqueue(shipCode);
        shipCode = "";
    }

    public float expectationTime;
    private float watchtime;

    private static bool achieve = false;

    private void SendTimer(float delta) {
        arrivalSeconds -= delta;
        if (arrivalSeconds < 0) {
            if (durabilityMatch < 0.4f) {
                IbayFine fine = new IbayFine(70, (int)(price / 2f));
                ibay.AddFine(fine);
            } else {
                if (itmstate > Ibay.GetState(durab)) {
                    // The fine is a third of the price, capped at 100, so a price of 450 gives
                    // 100.
                    IbayFine fine = new IbayFine(70, Mathf.Clamp((int)(price / 3f), 0, 100));
                    ibay.AddFine(fine);
                }
            }
            // Keeps a running average: a myrating of 4 over 3 reviews plus a new 2 gives (12 + 2)
            // / 4 = 3.5.
            ibay.reviews.Change( x => { Review rev = new Review(clientName, this); x.Add(rev); ibay.myrating = (ibay.myrating * ibay.reviewCount + rev.rating) / (ibay.reviewCount + 1); ibay.reviewCount++; ibay.getNotify.AddReviewNotify(rev); });
            ibay.UnRegisterTimer(SendTimer);
            ibay.RemoveSellItem(this);
            ibay.mySells++;
            Sing<Money>.get.AddMoney(price, PayType.Card);
        }
    }

    public void Remove() {
        Delete(); 
    }

    private void Delete() {
        ResetShipCode();
        if (ibay != null) {
            ibay.UnRegisterTimer(SendTimer);
            ibay.UnRegisterTimer(WatchTimer);
            ibay.UnRegisterTimer(ExpectTimer);
        }
    }

    ~SellItem() {
        Delete();
    }

    private void ExpectTimer(float delta) {
        expectationTime -= delta;
        if (expectationTime < 0) {
            SetAsSellable();
            ibay.AddFine(new IbayFine(69, 10));
            ibay.UnRegisterTimer(ExpectTimer);
        }
    }

    public void Reserve() {
        SetShipCode();
        clientName = Random.Range(700, 716);
        reserved = true;
        // Int Random.Range excludes the upper bound, so expectationTime is 600 to 899 and
        // clientName is 700 to 715.
        expectationTime = Random.Range(600, 900);
        ibay.RegisterTimer(ExpectTimer);
    }

    public bool Send(IbaySold sld) {
        // Accepts only an item with the same id, only once, and only while the listing is
        // reserved; on success SendTimer replaces ExpectTimer.
        if (solder.item.getId != sld.item.getId || sended) return false;
        if (reserved) {
            sended = true;
            durabilityMatch = Ibay.DurabilityMatch(sld, price);
            durab = sld.Durability();
            arrivalSeconds = Random.Range(120, 241);
            ibay.RegisterTimer(SendTimer);
            ibay.UnRegisterTimer(ExpectTimer);
            return true;
        }
        return false;
    }

    private void SetAsSellable() {
        ResetShipCode();
        clientName = 715;
        reserved = false;
        sended = false;
        UpdateWatchTime();
        ibay.RegisterTimer(WatchTimer);
    }

    private void UpdateWatchTime() {
        float x = ibay.SellingPower();
        // SellingPower 0 gives a watch time of 13 and SellingPower 1 gives 1; Lerp clamps values
        // outside that range.
        watchtime = Mathf.Lerp(13f, 1f, x);
    }

    private void WatchTimer(float delta) {
        watchtime -= delta;
        if (watchtime < 0) {
            views++;
            int roll = Random.Range(1, 40);
            int buyMax = 26;
            int buyMin = 24;
            float price2normal = price / (float)solder.normalPrice;
            // A buyer is rolled when the 1 to 39 roll lands between 24 and buyMax. buyMax rises
            // from 26 toward 31 as the price drops against minPrice (state 0) or against the
            // interval top. For example, price2normal 0.75 with an interval top of 0.8 gives t
            // 0.25 and a buyMax of 27.
            buyMax = Mathf.RoundToInt(Mathf.Lerp(buyMax, buyMax + 5, (int)itmstate == 0 ? 1 - (price / (float)solder.minPrice) : 1 - price2normal / Ibay.GetInterval(itmstate)[1]));
            // A buy or a like needs the state of the price ratio to be at most the listed state
            // and the price to be at most normalPrice.
            bool actIfBuy = Ibay.GetState(price / (float)solder.normalPrice) <= itmstate && price <= solder.normalPrice;
            if (roll <= buyMax && roll >= buyMin) {
                if (actIfBuy) {
                    this.Reserve();
                    ibay.getNotify.AddWishNotify(this);
                    ibay.UnRegisterTimer(WatchTimer);
                    return;
                }
            } else {
                int likeRoll = Random.Range(1, 5);
                // When the buy condition holds, one like roll in four adds a like.
                if (likeRoll == 2 & actIfBuy) {
                    likes++;
                }
            }
            UpdateWatchTime();
        }
    }

    public SellItem(Texture2D image, int cost, Ibay ibay, IbayTemplate template, ItemState itmstate) {
        // Stores a quarter-size copy made through a temporary RenderTexture; for example, a 1024
        // by 768 source becomes 256 by 192.
        this.image = new Texture2D(image.width / 4, image.height / 4, TextureFormat.RGBA32, false);
        RenderTexture rndt = RenderTexture.GetTemporary(this.image.width, this.image.height, 0);
        Graphics.Blit(image, rndt);
        Graphics.CopyTexture(rndt, this.image);
        RenderTexture.ReleaseTemporary(rndt);
        price = cost;
        this.ibay = ibay;
        category = template.category;
        item = template.item;
        this.itmstate = itmstate;
        solder = item.GetComponent<IbaySold>();
        SetAsSellable();
        // The static flag sets the achievement only once per run of the program.
        if (!achieve) {
            GlobalLoader.SetAchievement("ibay");
            achieve = true;
        }
    }
}
