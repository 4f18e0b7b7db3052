/*
 * Lists the player's own sell listings and opens one in the advert window when clicked, rebuilding
 * the list when that window closes. The list is rebuilt on enable and whenever mySellItems changes
 * while the page is active. The place-advert button opens the listing creation window.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PageSells : MonoBehaviour
{
    public label placeAdvert;
    public GameObject sellPref;
    public Transform pivot;
    Ibay main;
    private void OnEnable()
    {
        LoadSells();
    }

    private void LoadSells()
    {
        Utils.Edit(pivot, (x, y) => Destroy(x.gameObject));
        for (int i=0;i<main.mySellItems.Count;i++)
        {
            int id = i;
            SellItem slitem = main.mySellItems[id];
            GameObject gobj = Instantiate(sellPref, pivot);
            gobj.SetActive(true);
            label btn =  gobj.GetComponent<label>();
            btn.OnClick.AddListener(() =>
            {
                main.getAdvert.Open(slitem);
                // Added after Open, which resets onexit, so it survives and refreshes the list on
                // close.
                main.getAdvert.onexit += LoadSells;
            });
            gobj.transform.GetChild(0).GetComponent<Text>().text = slitem.name;
            // The category text is sentence 47 followed by sentence 300 plus the category index.
            gobj.transform.GetChild(1).GetComponent<Text>().text = Language.ReadSentence(47, true) +" " +Language.ReadSentence(slitem.category +300, true);
            gobj.transform.Find("likes").GetChild(0).GetComponent<Text>().text = slitem.likes.ToString();
            gobj.transform.Find("views").GetChild(0).GetComponent<Text>().text = slitem.views.ToString();
            gobj.transform.Find("price").GetComponent<Text>().text = slitem.price+Money.currency;
            // The "buyed" marker is shown only for reserved listings.
            gobj.transform.Find("buyed").gameObject.SetActive(slitem.reserved);
            Texture2D curr = slitem.image;
            RawImage obj = gobj.transform.Find("Ico").GetComponent<RawImage>();
            obj.texture = curr;
            // Crops the texture into the square icon. For width 200 and height 100, resolution is
            // 200, the offset is (0.25, 0) and the size is (0.5, 1).
            float resolution = Mathf.Max(curr.height, curr.width);
            obj.uvRect = new Rect(new Vector2((1 - curr.height / resolution) / 2, (1 - curr.width / resolution) / 2), new Vector2(curr.height / resolution, curr.width / resolution));
        }
    }

    void Start()
    {
        main.mySellItems.Register(x =>
        {
            if (!gameObject.activeSelf) return;
            LoadSells();
        });
    }
    
    void Awake()
    {
        main = GetComponentInParent<Ibay>();
        placeAdvert.OnClick.AddListener(() =>
        {
            main.PlayShot(PhoneSounds.OpenWindow);
            main.setAdvert.Open();
        });
    }
}
