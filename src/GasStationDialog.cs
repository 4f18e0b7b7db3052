/*
 * Dialog for buying fuel from a Refueller. The main page lists pumps; picking one opens a filling
 * page where the player sets 0 to 100 litres at litreCost each. A successful purchase places the
 * order through Refueller.AddOrder and closes the dialog.
 */
using UnityEngine;
using UnityEngine.UI;

public class GasStationDialog : PlayerDialog {
    Refueller refueller;

    GlobalLoader loader;

    //main
    Transform main;
    Transform filling;

    public Sprite[] numbers;
    label[] baks;
    [SerializeField] Image bakNumber;

    UIAnimer animer;

    Player pl;

    [SerializeField] Text[] fnumbers;
    [SerializeField] Text[] fmoney;
    Money money;

    int currentLitres;

    int currStation;

    bool inited = false;

    public override void LoadData(object data) {
        refueller = data as Refueller;
        // Start is called by hand so the setup exists before a page opens; the inited flag stops
        // Unity's own Start call from wiring the listeners twice.
        Start();
        OpenMainPage();
    }

    private void Start() {
        if (inited) return;
        money = Sing<Money>.get;
        pl = Sing<Player>.get;
        loader = Sing<GlobalLoader>.get;
        inited = true;
        animer = new UIAnimer(loader);

        main = transform.Find("main");
        // Child 0 of main is skipped, and every later child is treated as the button for pump x -
        // 1.
        baks = new label[main.childCount - 1];
        for (int x = 1; x < main.childCount; x++) {
            baks[x - 1] = main.GetChild(x).GetComponent<label>();
            // A per-iteration copy, so each listener keeps its own pump index rather than the
            // shared loop variable.
            int index = x - 1;
            baks[x - 1].OnClick.AddListener(() => {
                OpenFillingPage(index);
            });
        }

        filling = transform.Find("filling");

        // Escape closes the dialog from the main page, or returns to main from the filling page.
        loader.WantEscape(this, () => CloseDialog(), () => main.gameObject.activeInHierarchy, false, 10);
        loader.WantEscape(filling, () => OpenMainPage(), () => filling.gameObject.activeInHierarchy, false, 11);

        filling.transform.Find("plus").GetComponent<label>().OnClick.AddListener(() => {
            pl.PlaySound(PhoneSounds.Increment);
            // Left Shift steps by 5 instead of 1.
            currentLitres = Mathf.Clamp(currentLitres + (Input.GetKey(KeyCode.LeftShift) ? 5 : 1), 0, 100);
            SetLitres();
        });
        filling.transform.Find("minus").GetComponent<label>().OnClick.AddListener(() => {
            pl.PlaySound(PhoneSounds.Decrement);
            currentLitres = Mathf.Clamp(currentLitres - (Input.GetKey(KeyCode.LeftShift) ? 5 : 1), 0, 100);
            SetLitres();
        });

        filling.transform.Find("buy").GetComponent<label>().OnClick.AddListener(() => {
            var SUM = calculatedMoney;
            if (SUM <= 0) {
                Sing<ErrorHandler>.get.ShowError(1703);
                return;
            }
            // An unaffordable sum returns silently; a rejected order (1702 while the pump still
            // has fuel due) shows the error and charges nothing.
            if (!money.CanPurchase(SUM)) return;
            if (!refueller.AddOrder(currentLitres, currStation, out int id)) {
                Sing<ErrorHandler>.get.ShowError(id);
            } else {
                money.Buy(() => SUM, (x) => { });
                CloseDialog();
            }
        });

        bakNumber.transform.parent.GetComponent<label>().OnClick.AddListener(()=>OpenMainPage());
    }

    void OpenFillingPage(int station) {
        currStation = station;
        main.gameObject.SetActive(false);
        filling.gameObject.SetActive(true);
        bakNumber.sprite = numbers[station];
        currentLitres = 0;
        SetLitres();
    }

    void SetLitres() {
        // Digits fill the fields right to left with zero padding: 7 litres across three fields
        // gives 007, with fnumbers[0] holding 7. Digits beyond the field count are not shown.
        string dat = currentLitres.ToString();
        while (dat.Length < fnumbers.Length) dat = dat.Insert(0, "0");
        for (int x = 0; x < fnumbers.Length; x++) {
            fnumbers[x].text = dat[dat.Length - 1 - x].ToString();
        }
        dat = calculatedMoney.ToString();
        while (dat.Length < fmoney.Length) dat = dat.Insert(0, "0");
        for (int x = 0; x < fmoney.Length; x++) {
            fmoney[x].text = dat[dat.Length - 1 - x].ToString();
        }
    }

    int calculatedMoney => refueller.litreCost * currentLitres;

    void OpenMainPage() {
        filling.gameObject.SetActive(false);
        main.gameObject.SetActive(true);
    }

    public override void OnClose() { }
}
