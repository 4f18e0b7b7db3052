/*
 * Models one listing offered to the player. The constructor rolls the true wear, a listed wear
 * that can be inflated for low-rated sellers, a price and a listing lifetime in days. Buying
 * starts an arrival countdown driven by Ibay's timer, and when it expires a delivery notification
 * is posted.
 */
using UnityEngine;

public class IbayItem{
	private Ibay ibay;
	public int category;
	public string name => solder.GetName();
	public string description => solder.GetSpecifications();
	public Sprite image => solder.image;
	public Item item;
	private IbaySold solder;
	public int price;
	public float weartear;
	private float falseweartear;
	public Seller seller;
	private int day;
	private int maxDays;
	public DayCycle.Data deliveryDay;
	private float arrivalSeconds;

	public int deliveryPrice => solder.deliveryPrice();

	public void Remove() {
		if (ibay != null) {
			ibay.UnRegisterTimer(ArrivalUpdate);
		}
	}

	~IbayItem() {
		Remove();
	}

	public bool OnWay => arrivalSeconds > 0;

	private void ArrivalUpdate(float delta) {
		arrivalSeconds -= delta;
		if (arrivalSeconds < 0) {
			ibay.UnRegisterTimer(ArrivalUpdate);
			ibay.getNotify.AddDeliveryNotify(this);
		}
		deliveryDay = Sing<DayCycle>.get.sData;
		
	}

	public void BuyByOwn() {
		arrivalSeconds = Random.Range(120, 241);
		ibay.RegisterTimer(ArrivalUpdate);
	}

	public bool Take() {
		if (arrivalSeconds > 0) {
			return false;
		}
		return true;
	}

	private bool buyed = false;

	public bool Overdued() {
		buyed = (Sing<DayCycle>.get.GetDay() - day) >= maxDays;
		return buyed;
	}

	public ItemState itemState => Ibay.GetState(falseweartear);

	public bool liked = false;
	public bool inBasket = false;

	public IbayItem(Ibay ibay, IbayTemplate template, Seller seller) {
		this.ibay = ibay;
		day = Sing<DayCycle>.get.GetDay();
		// Rating 5 gives a lerp weight of 0 and a one-day life; rating 0 gives a random 2 to 5
		// days.
		maxDays = Mathf.RoundToInt(Mathf.Lerp(1f, Random.Range(2, 6), 1f - seller.rating / 5f));
		category = template.category;
		item = template.item;
		solder = item.GetComponent<IbaySold>();
		this.seller = seller;
		weartear = Random.Range(0.3f, 1f);
		// Listed wear equals the true wear for rating 5 and drifts toward a random value between
		// the true wear and 1 as the rating falls.
		falseweartear = Mathf.Lerp(weartear, Random.Range(weartear, 1f), 1f - seller.rating / 5f);
		float otherprice = 1f;
		if (Random.Range(0, 3) == 1) {
			otherprice = 0.8f;
		}
		// One roll in three applies a 0.8 factor. For example, normalPrice 1000, falseweartear 0.6
		// and that factor give a price of 480.
		price = (int)(otherprice * solder.normalPrice * falseweartear);
	}
}
