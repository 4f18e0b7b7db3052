/*
 * Shows the details of one listing and lets the player like it or put it in the basket. Open fills
 * every field and replaces the button handlers so they act only on the item just opened. A
 * subscription to ItemsChanged closes the panel when its item disappears from the listings, for
 * example after it expires or is bought.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PFItemDescription : MonoBehaviour {
	private Ibay main;
	public label exit;
	public Text prodName;
	public Image image;
	public Text description;
	public Text price;
	public Text delivery;
	public Text state;
	public Transform rating;
	private Rater rater;
	public Text username;
	public Text sellcount;
	public label tracker;
	public label basket;
	public Scrollbar scbar;

	private IbayItem curritem;

	public event Action onexit = () => { };

	private void Awake() {
		rater = new Rater(rating);

		main = GetComponentInParent<Ibay>();
		exit.OnClick.AddListener(() => {
			Exit();
			main.PlayShot(PhoneSounds.CloseWindow);
		});
	}

	/// <summary>
	/// Registration waits until Start, when the parent Ibay's Awake has already set up its event
	/// slots.
	/// </summary>
	private void Start() {
		main.RegisterEvent(Ibay.Event.ItemsChanged, () => {
			if(curritem == null)
				return;
			if(!main.ibayitems.Get().Contains(curritem))
				Exit();
		});

	}

	private void Exit() {
		// Clearing the item first keeps the ItemsChanged handler from closing an already closed
		// panel.
		curritem = null;
		Sing<Phone>.get.ShutDown(gameObject);
		onexit();
		onexit = () => { };
	}

	public void Open(IbayItem item) {
		curritem = item;
		onexit = () => { };
		transform.SetAsLastSibling();
		gameObject.SetActive(true);
		scbar.value = 1;
		prodName.text = item.name;
		image.sprite = item.image;
		description.text = item.description;
		price.text = item.price.ToString() + "$";
		// The price box is resized to fit its text plus 3 units of padding.
		price.rectTransform.sizeDelta = new Vector2(price.preferredWidth + 3f, price.rectTransform.sizeDelta.y);
		delivery.text = "<size=4>+" + Language.ReadSentence(52, true) + "</size> <size=5>" + item.deliveryPrice.ToString() + "$</size>";
		// The state's integer value selects both the colour from PFSetAdvert.stateColors and an
		// offset into the language sentences.
		state.text = Language.ReadSentence(74, true) + ": <color=#" + ColorUtility.ToHtmlStringRGBA(PFSetAdvert.stateColors[(int)item.itemState]) + ">" + Language.ReadSentence(76 + ((int)item.itemState), true) + "</color>";
		rater.SetRating(item.seller.rating);
		username.text = Language.ReadSentence(item.seller.name, true);
		sellcount.text = item.seller.sells.ToString();
		Text tx = tracker.GetComponentInChildren<Text>();
		tx.text = Language.ReadSentence(item.liked ? 50 : 32, true);
		// Listeners are cleared before adding, so toggles from earlier Open calls for other items
		// stop firing.
		tracker.OnClick.RemoveAllListeners();
		tracker.OnClick.AddListener(() => {
			item.liked = !item.liked;
			tx.text = Language.ReadSentence(item.liked ? 50 : 32, true);
			if(item.liked){
				main.PlayShot(PhoneSounds.Notify);
			} else {
				main.PlayShot(PhoneSounds.No);
			}
		});
		Text tx2 = basket.GetComponentInChildren<Text>();
		tx2.text = Language.ReadSentence(item.inBasket ? 51 : 31, true);
		basket.OnClick.RemoveAllListeners();
		basket.OnClick.AddListener(() => {
			item.inBasket = !item.inBasket;
			tx2.text = Language.ReadSentence(item.inBasket ? 51 : 31, true);
			// Adding to the basket points the phone at the basket button and closes the details;
			// removing keeps the panel open. Either way the basket view is refreshed afterwards.
			if(item.inBasket) {
				Sing<Phone>.get.SetPivot((RectTransform)main.basket_pref.GetComponent(typeof(RectTransform)));
				main.PlayShot(PhoneSounds.Notify);
				Exit();
			} else {
				main.PlayShot(PhoneSounds.No);
			}
			main.basket.Update();
		});
	}
}
