/*
 * Runs the listing form for a new sale: the user picks a photo, the form fills in the camera's
 * name, category, recommended price and condition, and the user edits the price before placing the
 * advert. Awake wires every control. The photo picker calls UpdateItem, which sets currTex and
 * camerData together, and the place button reads both to build a SellItem in the parent Ibay's
 * mySellItems. Open must run before each use so that ResetVals clears the last photo and the left
 * menu is locked. Exit or ForceExit then unlocks the menu and fires onexit once.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class PFSetAdvert : MonoBehaviour
{
    Ibay main;
    public label exit;
    public label chPhoto;
    public Text notice;
    public ExDropdown condition;
    public Text category;
    public Text itemName;
    public Text recommendPrice;
    public label placeAdvert;
    public InputField inpfield;
    public RawImage actualImage;
    public Text chosePhoto;
    /// <summary>
    /// One colour per condition option, indexed by the dropdown value. It must keep the same count
    /// as the five options built in Awake.
    /// </summary>
    public static Color[] stateColors = new Color[]
    {
        new Color(0.3f, 0.3f, 0.3f),
        new Color(1f, 0f, 0f),
        new Color(0.8f, 0.6f, 0f),
        new Color(0f, 0f, 1),
        new Color(0f, 0.7f, 0f),
    };
    ParentedWindow prtWnd;
    /// <summary>
    /// Set only by UpdateItem and cleared by ResetVals. camerData is meaningful only while this
    /// holds a non-null texture, which the place button checks first.
    /// </summary>
    InformedTexture currTex;
    IbaySold.CameraData camerData;
    Phone pl;
    void Awake()
    {
        pl = Sing<Phone>.@get;
        prtWnd = new ParentedWindow(transform);
        main = GetComponentInParent<Ibay>();
        exit.OnClick.AddListener(() =>
        {
            Exit();
            pl.PlayShot(PhoneSounds.CloseWindow);
        });
        List<Dropdown.OptionData> opts = new List<Dropdown.OptionData>();
        // Recolours the caption whenever the condition changes, including changes made in code by
        // UpdateItem.
        condition.onValueChanged.AddListener(x =>
        {
            condition.captionText.color = stateColors[x];
        });
        // Sentences 76 to 80 give five options, one for each entry of stateColors.
        for (int x = 76; x < 81; x++)
        {
            opts.Add(new Dropdown.OptionData(Language.ReadSentence(x)));
        }
        condition.options = opts;
        // Keeps only the digits and re-appends the currency, so typing "a12" leaves "12" plus the
        // currency. The write goes through SetTextWithoutNotify so that it does not fire this
        // listener again.
        inpfield.onValueChanged.AddListener(x =>
        {
            Regex reg = new Regex(@"\D");
            string value = reg.Replace(x, "");
            inpfield.SetTextWithoutNotify(value + Money.currency);
        });
        // When editing ends, an empty field or a value below 3 is replaced with 3; for example,
        // "1" becomes "3" plus the currency.
        inpfield.onEndEdit.AddListener(x =>
        {
            Regex reg = new Regex(@"\D");
            string value = reg.Replace(x, "");
            if (value == "" || int.Parse(value) < 3) inpfield.SetTextWithoutNotify(3 + Money.currency);
        });
        chPhoto.OnClick.AddListener(() =>
        {
            Sing<PhonePhotos>.@get.ShowPhotos(prtWnd, (dat) =>
            {
                // A photo is accepted only if its data slot 0 yields a camera id and its texture
                // is not null. Otherwise the form refuses with notice 75.
                if (dat.ReadData(0, out string id_cm) && !dat.IsNull)
                {
                    UpdateItem(dat);
                }
                else
                {
                    pl.PlayShot(PhoneSounds.No);
                    MakeNotice(75);
                }
            });
        });
        placeAdvert.OnClick.AddListener(() =>
        {
            if (currTex == null || currTex.IsNull)
            {
                MakeNotice(73);
                pl.PlayShot(PhoneSounds.No);
                return;
            }

            // The checks run in order: no number, then a price above twice the camera's
            // normalPrice (with 50, a price of 101 is refused and 100 is accepted), then any
            // unpaid fine in main.fines.
            int price = ReadPrice();
            if (price == -1)
            {
                MakeNotice(86);
                pl.PlayShot(PhoneSounds.No);
            }
            else if (price > camerData.normalPrice * 2)
            {
                MakeNotice(87);
                pl.PlayShot(PhoneSounds.No);
            }
            else if (main.fines.Count > 0)
            {
                MakeNotice(104);
                pl.PlayShot(PhoneSounds.No);
            }
            else
            {
                // Applies the same minimum of 3 that onEndEdit enforces; for example, a price of 0
                // becomes 3.
                if (price < 3) price = 3;
                // The condition is mapped by position in the ItemState values, so the dropdown
                // order must match the enum order.
                main.mySellItems.Change(x => x.Add(new SellItem(currTex.texture, price, main, main.itemTemplates[camerData.templateId], (ItemState)System.Enum.GetValues(typeof(ItemState)).GetValue(condition.value))));
                pl.PlayShot(PhoneSounds.Notify);
                Exit();
            }

        });
    }
    /// <summary>
    /// Strips every non-digit from the field, which includes the currency suffix, and returns -1
    /// when no digits remain.
    /// </summary>
    int ReadPrice()
    {
        Regex reg = new Regex(@"\D");
        string value = inpfield.text;
        string val = reg.Replace(value, "");
        if (string.IsNullOrEmpty(val)) return -1;
        else return int.Parse(val);
    }
    void UpdateItem(InformedTexture tex)
    {

        currTex = tex;

        if (currTex == null || currTex.IsNull)
        {
            chosePhoto.gameObject.SetActive(true);
            actualImage.gameObject.SetActive(false);
        }
        else
        {
            allData.gameObject.SetActive(true);
            actualImage.gameObject.SetActive(true);
            chosePhoto.gameObject.SetActive(false);
            string id_cm;
            tex.ReadData(0, out id_cm);
            // Camera data is looked up by the id stored in slot 0 of the photo.
            IbaySold.CameraData data = IbaySold.ReadCameraData(id_cm);
            camerData = data;
            actualImage.texture = currTex.texture;

            // Crops the image to a centred square. For a texture 200 wide and 100 high, maxsz is
            // 200, so the rect is x 0.25, y 0, width 0.5 and height 1.
            float maxsz = Mathf.Max(currTex.texture.height, currTex.texture.width);
            actualImage.uvRect = new Rect((1 - (currTex.texture.height / maxsz)) / 2, (1 - (currTex.texture.width / maxsz)) / 2, currTex.texture.height / maxsz, currTex.texture.width / maxsz);
            itemName.text = $"{Language.ReadSentence(85)}:\n<size=5><i>{data.name}</i></size>";
            category.text = $"{Language.ReadSentence(47)}:\n<size=5><i>{Language.ReadSentence(data.category)}</i></size>";
            recommendPrice.text = $"{Language.ReadSentence(46)}: <size=5>{data.recprice}{Money.currency}</size>";
            // Setting the value through the property raises onValueChanged when the value differs,
            // which also recolours the caption.
            condition.value = ((int)Ibay.GetState(data.durability));
            // This assignment fires the field's listener, which appends the currency to the
            // recommended price.
            inpfield.text = data.recprice.ToString();
        }
    }
    /// <summary>
    /// Shows sentence number text in the notice and plays a two-second wobble on the notice's child
    /// image, which is rects[1] per the registration in Start.
    /// </summary>
    void MakeNotice(int text)
    {
        Image imag = notice.transform.GetChild(0).GetComponent<Image>();
        notice.text = Language.ReadSentence(text);
        main.uianimer.Animate(notice.gameObject,
        (rects, delta, refresh) =>
        {

            if (!refresh)
            {
                // rm runs 0 to 1 three times over the animation. a traces 0, -1, 0, +1, 0 in each
                // cycle; for example, delta 0.1 gives rm 0.3 and a -0.8, which rotates the image
                // by -10.4 degrees.
                float rm = (((delta * 3f) % 1f));
                int round = ((int)(rm / 0.5f)) % 2;
                int round2 = ((int)(rm / 0.25f)) % 2;
                float a = Mathf.Sign((round - 1)) * (round2 - Mathf.Sign(round2 - 1) * ((rm % 0.25f) / 0.25f));
                rects[1].localEulerAngles = new Vector3(0, 0, a * 13f);
                // The scale is 1.15 at a = -1 and 1.0 at a = +1.
                rects[1].localScale = new Vector3(1 + (1 - ((a + 1) / 2)) * 0.15f, 1 + (1 - ((a + 1) / 2)) * 0.15f, 1);
                Color col = notice.color;
                Color col2 = imag.color;
                col.a = 1;
                col2.a = 1;
                // Fades in over the first tenth of the animation and out over the last tenth. At
                // delta 0.05 the alpha is 0.5.
                float val = delta / 0.1f;
                if (delta <= 0.1f)
                {
                    col2.a = val;
                    col.a = val;
                }
                if (delta >= 0.9f)
                {
                    val = 1 - ((delta - 0.9f) / 0.1f);
                    col2.a = val;
                    col.a = val;
                }
                notice.color = col;
                imag.color = col2;

            }

        }, 2);
    }
    /// <summary>
    /// Reset to an empty action after each exit, so handlers added by a caller run for one opening
    /// only.
    /// </summary>
    public event System.Action onexit = () => { };
    public void Open()
    {
        onexit = () => { };
        Sing<LeftMenu>.@get.Lock(true);
        ResetVals();
        transform.SetAsLastSibling();
        gameObject.SetActive(true);
    }
    void Start()
    {
        // Pressing home or hiding the phone closes the form at once, without the shutdown path.
        Sing<Phone>.@get.home += () => { ForceExit(); };
        Sing<LeftMenu>.@get.OnPhoneHide += () => { ForceExit(); };
        // Registers the notice and its first child as one group, so that Animate can reset both to
        // their starting layout.
        main.uianimer.Register(new GameObject[] { notice.gameObject, notice.transform.GetChild(0).gameObject });
    }
    /// <summary>
    /// Deactivates the form immediately, while Exit hands the object to Phone.ShutDown. Both unlock
    /// the left menu, run onexit once and close prtWnd.
    /// </summary>
    void ForceExit()
    {
        onexit();
        Sing<LeftMenu>.@get.Lock(false);
        onexit = () => { };
        prtWnd.Close();
        gameObject.SetActive(false);
    }
    void Exit()
    {
        Sing<Phone>.@get.ShutDown(gameObject);
        Sing<LeftMenu>.@get.Lock(false);
        onexit();
        onexit = () => { };
        prtWnd.Close();
    }
    /// <summary>
    /// Clears the chosen photo and shows the "choose photo" prompt, so the place button refuses
    /// until a new photo is picked.
    /// </summary>
    void ResetVals()
    {
        currTex = null;
        allData.gameObject.SetActive(false);
        chosePhoto.gameObject.SetActive(true);
        actualImage.gameObject.SetActive(false);
    }
    public Transform allData;
}
