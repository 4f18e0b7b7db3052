/*
 * Shows the bought items as a list. Open activates the window, brings it to the front and rebuilds
 * one row from productPref per entry in main.buyedItems, with image, name, day data, seller and
 * delivery status.
 */
using UnityEngine;
using UnityEngine.UI;

public class PFTracking : MonoBehaviour
{
    Ibay main;
    public label exit;
    public GameObject productPref;
    public Transform pivot;
    void Awake()
    {
        main = GetComponentInParent<Ibay>();
        exit.OnClick.AddListener(() =>
        {
            Exit();
            main.PlayShot(PhoneSounds.CloseWindow);
        });
    }

    public event System.Action onexit;
    void Exit()
    {
        Sing<Phone>.@get.ShutDown(gameObject);
        onexit();
        onexit = () => { };
    }
    /// <summary>
    /// Destroys every existing row before rebuilding, so repeated opens never duplicate entries.
    /// </summary>
    void UpdateLabel()
    {
        pivot.Edit((x, y) => Object.Destroy(x.gameObject));
        for (int x = 0; x < main.buyedItems.Count; x++)
        {
            IbayItem itm = main.buyedItems[x];
            GameObject nm = Instantiate(productPref, pivot);
            nm.SetActive(true);
            nm.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = itm.image;
            nm.transform.Find("name").GetComponent<Text>().text = itm.name;
            // The day text comes from DayCycle's current sData, so it is the same on every row.
            nm.transform.Find("data").GetComponent<Text>().text = $"{Language.ReadSentence(64)}: {Sing<DayCycle>.@get.sData.sData}\n{Language.ReadSentence(65)}: {Language.ReadSentence(itm.seller.name)}";
            // The status colour and text depend on OnWay: the ontheway colour with sentence 62, or
            // the delivered colour with sentence 63.
            nm.transform.Find("status").GetComponent<Text>().text = $"{Language.ReadSentence(61)}: <color=#{(itm.OnWay ? $"{ColorUtility.ToHtmlStringRGBA(Ibay.ontheway)}>{Language.ReadSentence(62)}" : $"{ColorUtility.ToHtmlStringRGBA(Ibay.delivered)}>{Language.ReadSentence(63)}")}</color>";
        }
    }
    public void Open()
    {
        gameObject.SetActive(true);
        onexit = () => { };
        transform.SetAsLastSibling();
        UpdateLabel();
    }
}
