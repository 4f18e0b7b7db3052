/*
 * Holds the player's wallet and card balances and handles payouts and purchases. Balances are kept
 * as ACFloat, which stores each value offset by a random seed. A purchase picks its payment type
 * from LeftMenu.currentid: 1 is wallet, 2 is card, and anything else uses whichever can pay,
 * wallet first. It plays the pay animation, deducts through MakePurchase, and reports the result
 * to the caller's accept callback. Saver hooks record loose MoneyStack objects relative to the
 * first club on save and recreate them after loading.
 */
using Club;
using Club.Saves;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Stores seed plus value instead of the value itself; the seed is a whole number from 30 to 229.
/// For example, 400 with seed 57 is stored as 457, and val returns 457 - 57 = 400.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public struct ACFloat {
    [JsonProperty]
    float seed;
    [JsonProperty]
    float all;

    public ACFloat(float value) {
        System.Random rnd = new System.Random();
        this.seed = (int)(rnd.NextDouble() * 200) + 30f;
        this.all = this.seed + value;
    }

    [JsonProperty]
    public float val {
        get {
            return all - seed;
        }
        set {
            // Keeps the seed and moves only the stored sum.
            all = seed + value;
        }
    }
}

[JsonObject(MemberSerialization.OptIn)]
public class Money : MonoBehaviour, ISaveable
{
    private static string cachedcurr = "$";
    public static string currency => cachedcurr;

    [JsonProperty]
    public ACFloat walletmoney = new ACFloat(400f), cardmoney = new ACFloat(0f);
    /// <summary>
    /// The cast truncates toward zero, so 12.9 shows as "12$".
    /// </summary>
    public string GetWalletMoney() => ((int)walletmoney.val).ToString() + "$";
    public string GetCardMoney() => ((int)cardmoney.val).ToString() + "$";

    /// <summary>
    /// Makes the same payment-type choice as Buy; pass showerror false for a silent check.
    /// </summary>
    public bool CanPurchase(int val, bool showerror = true) {
        var lm = Sing<LeftMenu>.get;
        if (lm.currentid == 1) {
            if (!CanPurchase(val, PayType.Wallet)) {
                if (showerror)
                    Sing<ErrorHandler>.get.ShowError(8805, ErrorType.Neutral);
                return false;
            }
            return true;
        }
        if (lm.currentid == 2) {
            if (!CanPurchase(val, PayType.Card)) {
                if (showerror)
                    Sing<ErrorHandler>.get.ShowError(8804, ErrorType.Neutral);
                return false;
            }
            return true;
        }
        if (!CanPurchase(val, PayType.Card) && !CanPurchase(val, PayType.Wallet)) {
            if (showerror)
                Sing<ErrorHandler>.get.ShowError(8803, ErrorType.Neutral);
            return false;
        }
        return true;
    }

    public bool CanPurchase(int value, PayType ptype) {
        switch(ptype) {
            // A purchase may bring the balance to exactly zero.
            case PayType.Card: return (cardmoney.val - value >= 0);
            case PayType.Wallet: return (walletmoney.val - value >= 0);
        }
        return false;
    }

    public Club.Saves.Save.Saver saver => m_saver;
    Save.Saver m_saver;

    [JsonProperty]
    MoneyStack.SaveData[] savedMoney;

    /// <summary>
    /// Positions are stored relative to the first club; savedMoney stays null when no stacks exist.
    /// </summary>
    void OnSave() {
        var stacks = FindObjectsOfType<MoneyStack>();
        savedMoney = null;
        if (stacks != null && stacks.Length != 0) {
            var club = MyClub.GetClubs()[0];
            savedMoney = new MoneyStack.SaveData[stacks.Length];
            for (int i = 0; i < stacks.Length; i++) {
                savedMoney[i] = new MoneyStack.SaveData(stacks[i], club.transform.position);
            }
        }
    }


    /// <summary>
    /// After a delay, recreates each stack at the club's position plus its saved offset, then
    /// clears the list so the stacks are not created twice.
    /// </summary>
    void OnLoaded() {
        Utils.LateStart(3, () => {
            if (savedMoney != null) {
                var club = MyClub.GetClubs()[0];
                for(int i = 0; i < savedMoney.Length; i++) {
                    var sm = savedMoney[i];
                    MoneyStack.CreateMoney(club.transform.position + sm.relatedPos, Quaternion.Euler(sm.rot), sm.moneyCount);
                }
                savedMoney = null;
            }

        });
    }

    void Awake() {
        // Created in Awake so the save hooks exist before any load runs.
        m_saver = new Save.Saver(this);

        m_saver.OnSave += OnSave;
        m_saver.OnLoaded += OnLoaded;
    }


    void Start() {
        UpdateWallet();
    }

    public MeshRenderer wallet;
    /// <summary>
    /// Picks the largest note that fits by taking the smallest positive quotient: 120 gives [2, 24,
    /// 120], which selects "50"; 7 gives [0, 1, 7], which selects "5"; 3 selects "1". The wallet is
    /// hidden below 1.
    /// </summary>
    void UpdateWallet() {
        Sing<LeftMenu>.get.UpdateText(1, Sing<Money>.get.GetWalletMoney());
        if (walletmoney.val < 1f) {
            wallet.gameObject.SetActive(false);
        }
        else {
            wallet.gameObject.SetActive(true);
            int[] divs = new int[3] {
                ((int)walletmoney.val) / 50, 
                ((int)walletmoney.val) / 5, 
                ((int)walletmoney.val)
            };
            string[] names = new string[3] {
                "50",
                "5",
                "1"
            };

            int min = int.MaxValue;
            int minindex = 2;
            Utils.Modify(divs, (x, y) => {
                if (x > 0 && x < min) {
                    min = x;
                    minindex = y;
                }
            });

            wallet.sharedMaterial = Resources.Load<Material>("Dollars/" + names[minindex]); 
        }
    }

    void UpdateCard() {
        Sing<LeftMenu>.get.UpdateText(2, Sing<Money>.get.GetCardMoney());
    }

    /// <summary>
    /// Any other payment type is ignored.
    /// </summary>
    public void AddMoney(int amount, PayType ptype) {
        switch(ptype) {
            case PayType.Wallet: walletmoney.val += amount; UpdateWallet(); break;
            case PayType.Card: cardmoney.val += amount; UpdateCard(); break;
        }
    }
    
    /// <summary>
    /// vl is called for the affordability check and again when the animation finishes, so the price
    /// charged is the one at that moment, and MakePurchase checks it again. The wallet purchase
    /// runs in PlayAnim's second callback and the card purchase in its first.
    /// </summary>
    public void Buy(System.Func<int> vl, System.Action<bool> accept) {
        LeftMenu menu = Sing<LeftMenu>.get;
        int value = vl();
        if (menu.currentid == 1) {
            if (!CanPurchase(value, PayType.Wallet)) {
                Sing<ErrorHandler>.get.ShowError(8805, ErrorType.Neutral);
                accept(false);
                return;
            }
            menu.PlayAnim("pay", 0.6f, x => { }, x => {
                if (MakePurchase(vl(), PayType.Wallet)) {
                    Sing<Player>.get.PlaySound(MySounds.WalletBuy, 0.2f);
                    UpdateWallet();
                    accept(true);
                }
                else {
                    Sing<ErrorHandler>.get.ShowError(8805, ErrorType.Neutral);
                    accept(false);
                }
            });
            return;
        }
        if (menu.currentid == 2) {
            if (!CanPurchase(value, PayType.Card)) {
                Sing<ErrorHandler>.get.ShowError(8804, ErrorType.Neutral);
                accept(false);
                return;
            }
            menu.PlayAnim("pay", 0.6f, x => {
                if (MakePurchase(vl(), PayType.Card)) {
                    Sing<Player>.get.PlaySound(MySounds.CardBuy, 0.2f);
                    UpdateCard();
                    accept(true);
                }
                else {
                    Sing<ErrorHandler>.get.ShowError(8804, ErrorType.Neutral);
                    accept(false);
                }
            }, null);
            return;
        }


        // With no method selected, the menu is switched to wallet (or to card below), and the same
        // pay flow runs after LockForTime.
        if (CanPurchase(value, PayType.Wallet)) {
            menu.Set(1);
            menu.LockForTime(menu.currentid == -1 ? 0.3f : 0.6f, x => {
                x.PlayAnim("pay", 0.6f, n => { }, y => {
                    if (MakePurchase(vl(), PayType.Wallet)) {
                        Sing<Player>.get.PlaySound(MySounds.WalletBuy, 0.2f);
                        UpdateWallet();
                        accept(true);
                    }
                    else {
                        Sing<ErrorHandler>.get.ShowError(8805, ErrorType.Neutral);
                        accept(false);
                    }
                });
            }, null);
            return;
        }
        if (CanPurchase(value, PayType.Card)) {
            menu.Set(2);
            menu.LockForTime(menu.currentid == -1 ? 0.3f : 0.6f, x => {
                x.PlayAnim("pay", 0.6f, y => {
                    if (MakePurchase(vl(), PayType.Card)) {
                        Sing<Player>.get.PlaySound(MySounds.CardBuy, 0.2f);
                        UpdateCard();
                        accept(true);
                    }
                    else {
                        Sing<ErrorHandler>.get.ShowError(8804, ErrorType.Neutral);
                        accept(false);
                    }
                }, null);
            }, null);
            return;
        }
        Sing<ErrorHandler>.get.ShowError(8803, ErrorType.Neutral);
        accept(false);
    }

    /// <summary>
    /// Checks the balance again and deducts only if it can pay; returns false and changes nothing
    /// otherwise.
    /// </summary>
    public bool MakePurchase(int value, PayType ptype) {
        if (!CanPurchase(value, ptype)) return false;
        switch(ptype) {
            case PayType.Wallet:
                walletmoney.val -= value;
                break;
            case PayType.Card:
                cardmoney.val -= value;
                break;
        }
        return true;
    }
}
