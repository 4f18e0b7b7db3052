/*
 * Ibay browse page that shows either the first few items or every item in the chosen category.
 * OnEnable resets the category each time the page appears. The ItemsChanged event reloads the page
 * only while it is active. Each product card gets an image, name, condition, like toggle, seller
 * rating and price, and clicking the card opens the item description window.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PageFind : MonoBehaviour
{
    public GameObject productPref;
    public Transform pivot;
    public Text labelname;
    int currentCategory = -1;
    Ibay main;
    label categories;
    label saved;
    private void OnEnable()
    {
        ResetCategory();
        LoadCategory();
        main.basket.Update();
    }
    void Start()
    {
        main.RegisterEvent(Ibay.Event.ItemsChanged, () =>
        {
            if (!gameObject.activeSelf) return;
            LoadCategory();
            main.basket.Update();
        });
    }
    void ResetCategory()
    {
        currentCategory = -1;
    }
    void SetCategory(int id)
    {
        currentCategory = id;
    }
    void LoadCategory()
    {
        if(currentCategory == -1)
        {
            labelname.text = Language.ReadSentence(29, true);
            var items = Sing<Ibay>.get.ibayitems.Get();
            var list = items.ToList();
            // Clamp(6, 0, count) yields the smaller of 6 and the item count: 4 items gives
            // Take(4), 10 items gives Take(6).
            CreateProducts(items.Take(Mathf.Clamp(6, 0, list.Count)).ToArray());

        }
        else
        {
            
            // The category's name field is used as a sentence id for Language.
            labelname.text = Language.ReadSentence(main.categs[currentCategory].name, true);
            CreateProducts(Sing<Ibay>.get.ibayitems.Get().Where(x => x.category == currentCategory).ToArray());
        }
        
    }

    void CreateProducts(IbayItem[] items)
    {
        Utils.Edit(pivot, (x, y) => Destroy(x.gameObject));
        for (int i = 0; i < items.Length; i++)
        {
            IbayItem ibtm = items[i];
            var obj = Instantiate(productPref, pivot);
            obj.SetActive(true);
            obj.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = items[i].image;
            obj.transform.Find("name").GetComponent<Text>().text = items[i].name;
            // The item state index chooses the color from PFSetAdvert.stateColors and sentence 76
            // plus that index, the same scheme used in the advert window.
            obj.transform.Find("using").GetComponent<Text>().text = Language.ReadSentence(74, true) + ": <size=4><color=#" + ColorUtility.ToHtmlStringRGBA(PFSetAdvert.stateColors[Utils.tint(items[i].itemState)]) + "> " + Language.ReadSentence(Utils.tint(items[i].itemState) + 76, true) + "</color></size>";
            label tosaves = obj.transform.Find("tosaves").GetComponent<label>();
            if (ibtm.liked) tosaves.ChangeMainColor(Ibay.likeColor);
            // Toggles liked on the item itself; unliking returns the button to its earliest color.
            tosaves.OnClick.AddListener(() =>
            {
                ibtm.liked = !ibtm.liked;
                if (ibtm.liked) tosaves.ChangeMainColor(Ibay.likeColor);
                else
                    tosaves.SetEarliestColor();
            });
            Rater rater = new Rater(obj.transform.Find("rating"));
            rater.SetRating(items[i].seller.rating);
            obj.transform.Find("price").GetComponent<Text>().text = items[i].price + "$";
            label btn=obj.GetComponent<label>();
            btn.OnClick.AddListener(() =>
            {
                main.descriptor.Open(ibtm);
                // Added after Open, which resets onexit in the listing window, so the list is
                // rebuilt when the description closes.
                main.descriptor.onexit += LoadCategory;
                main.PlayShot(PhoneSounds.OpenWindow);
            });
        }
    }
    void Awake()
    {
        main = GetComponentInParent<Ibay>();
        categories= transform.Find("categories").GetComponent<label>();
        saved= transform.Find("saved").GetComponent<label>();
        // Existing listeners are cleared before new ones are added.
        categories.OnClick.RemoveAllListeners();
        saved.OnClick.RemoveAllListeners();
        categories.OnClick.AddListener(() =>
        {
            // The category picker's callback supplies the chosen id, which is then stored and
            // loaded.
            main.categories.Open(main.categs, (gtc, id) =>
            {
                SetCategory(id);
                LoadCategory();
            });
            main.PlayShot(PhoneSounds.OpenWindow);
        });
        saved.OnClick.AddListener(() =>
        {
            main.saves.Open();
            // The list is rebuilt when the saved-items window closes.
            main.saves.onexit += LoadCategory;
            main.PlayShot(PhoneSounds.OpenWindow);

        });
    }
}
