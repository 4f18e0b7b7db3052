/*
 * Runs the phone's marketplace app: it keeps the current listings, the items the player bought,
 * the player's own sale offers, reviews and fines, and persists only the members marked for JSON.
 * Awake builds the item-template table and hooks list notifications. Start fills the seller pool,
 * wires the bottom tabs to their pages and creates the first batch of listings. Later batches come
 * from DayCycle day updates and from a FixedUpdate timer, and overdue listings are dropped and
 * credited to their seller. Panels subscribe through RegisterEvent and RegisterTimer and are
 * called back when listings change or about once per second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Club.Saves;
using Newtonsoft.Json;

/// <summary>
/// Opt-in serialization means only the four JsonProperty members (sales count, rating, review count
/// and fines) go into saves; listings, purchases, reviews and sellers are not stored by this class.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class Ibay : MonoBehaviour, IDay, INotifable, ISaveable {

	[JsonProperty]
	public int mySells = 0;
	[JsonProperty]
	public float myrating = 0f;
	[JsonProperty]
	public int reviewCount = 0;

	public Sprite ico;
	public const float maxRatingValue = 5;
	public Transform window;
	private label finder;
	private label profile;
	private label notific;
	public label sells;
	private PageFind pageFind;
	private Transform pageProfile;
	private Transform pageSells;
	private Transform pageNotify;
	private Transform lowpanel;

	private Phone phone;

	public enum Event {
		ItemsChanged
	}
	/// <summary>
	/// One delegate slot per Event value, indexed by the enum's integer value; Awake fills every
	/// slot with an empty action so it can be invoked without a null check.
	/// </summary>
	private Action[] eventacts = new Action[System.Enum.GetValues(typeof(Event)).Length];
	/// <summary>
	/// Called from FixedUpdate with the seconds elapsed since the previous call; it starts as a
	/// no-op so it is safe to invoke with no subscribers.
	/// </summary>
	private Action<float> timeUpdater = x => { };

	public IbayBasket basket;
	public Transform basket_pref;
	public NotifiedList<IbayItem> ibayitems = new NotifiedList<IbayItem>();
	public List<IbayItem> buyedItems = new List<IbayItem>();
	public NotifiedList<SellItem> mySellItems = new NotifiedList<SellItem>();
	public NotifiedList<Review> reviews = new NotifiedList<Review>();
	[JsonProperty]
	public NotifiedList<IbayFine> fines = new NotifiedList<IbayFine>();
	[HideInInspector]
	public Seller[] sellers;
	[HeaderAttribute("Categories and names")]
	public PFCategories.Category[] categs;
	public IbayTemplate[] itemTemplates;
	public UIAnimer uianimer;

	private Club.Saves.Save.Saver m_saver;
	private float timeupdater;

	public PFCategories categories;
	public PFItemDescription descriptor;
	public PFSaves saves;
	public PF_Basket basketList;
	public PFTracking tracking;
	public PFReviews reviewList;
	public PFSetAdvert setAdvert;
	public PF_GetAdvert getAdvert;
	public PF_Fines getFines;
	public PageNotify getNotify;

	private void Awake() {
		m_saver = new Save.Saver(this);

		itemTemplates = new IbayTemplate[] {
			new IbayTemplate{category = 0, item = Sing<GlobalLoader>.get.GetItem(450)},
			new IbayTemplate{category = 0, item = Sing<GlobalLoader>.get.GetItem(452)},
			new IbayTemplate{category = 0, item = Sing<GlobalLoader>.get.GetItem(454)},


			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(500)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(501)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(502)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(503)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(504)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(505)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(506)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(507)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(508)},
			new IbayTemplate{category = 1, item = Sing<GlobalLoader>.get.GetItem(509)},

			new IbayTemplate{category = 2, item = Sing<GlobalLoader>.get.GetItem(296)},
			new IbayTemplate{category = 2, item = Sing<GlobalLoader>.get.GetItem(298)},
			new IbayTemplate{category = 2, item = Sing<GlobalLoader>.get.GetItem(300)},


			new IbayTemplate{category = 3, item = Sing<GlobalLoader>.get.GetItem(900)},
			new IbayTemplate{category = 3, item = Sing<GlobalLoader>.get.GetItem(901)},
			new IbayTemplate{category = 3, item = Sing<GlobalLoader>.get.GetItem(902)},
			new IbayTemplate{category = 3, item = Sing<GlobalLoader>.get.GetItem(903)},
			new IbayTemplate{category = 3, item = Sing<GlobalLoader>.get.GetItem(904)},
			new IbayTemplate{category = 3, item = Sing<GlobalLoader>.get.GetItem(905)},

			new IbayTemplate{category = 4, item = Sing<GlobalLoader>.get.GetItem(800)},
			new IbayTemplate{category = 4, item = Sing<GlobalLoader>.get.GetItem(801)},
			new IbayTemplate{category = 4, item = Sing<GlobalLoader>.get.GetItem(802)},
			new IbayTemplate{category = 4, item = Sing<GlobalLoader>.get.GetItem(803)},
			
			new IbayTemplate{category = 5, item = Sing<GlobalLoader>.get.GetItem(850)},
			new IbayTemplate{category = 5, item = Sing<GlobalLoader>.get.GetItem(851)},
			new IbayTemplate{category = 5, item = Sing<GlobalLoader>.get.GetItem(852)},

			new IbayTemplate{category = 6, item = Sing<GlobalLoader>.get.GetItem(400)},
			new IbayTemplate{category = 6, item = Sing<GlobalLoader>.get.GetItem(402)},
			new IbayTemplate{category = 6, item = Sing<GlobalLoader>.get.GetItem(404)},
			new IbayTemplate{category = 6, item = Sing<GlobalLoader>.get.GetItem(406)},
			new IbayTemplate{category = 6, item = Sing<GlobalLoader>.get.GetItem(408)},
			new IbayTemplate{category = 6, item = Sing<GlobalLoader>.get.GetItem(410)},
			new IbayTemplate{category = 6, item = Sing<GlobalLoader>.get.GetItem(412)},

			new IbayTemplate{category = 7, item = Sing<GlobalLoader>.get.GetItem(630)},
			new IbayTemplate{category = 7, item = Sing<GlobalLoader>.get.GetItem(631)},

			new IbayTemplate{category = 8, item = Sing<GlobalLoader>.get.GetItem(651)},
			new IbayTemplate{category = 8, item = Sing<GlobalLoader>.get.GetItem(650)},
		};

		// Keeps at most ten reviews by dropping the oldest from the front, destroying its image
		// object first so the Unity object is released along with the entry.
		reviews.Register(x => {
			while(x.Count > 10){
				if(x[0].image != null)
					Destroy(x[0].image);
				x.RemoveAt(0);
			}
		});

		uianimer = new UIAnimer(this);

		// Any change to the listings is forwarded to the ItemsChanged subscribers; the slot is
		// filled just below, before any change can happen.
		ibayitems.Register(x => {
			eventacts[(int)Event.ItemsChanged]();
		});

		for(int i = 0; i < eventacts.Length; i++) {
			eventacts[i] = () => { };
		}

		phone = Sing<Phone>.get;
		// The basket is built over the listing list itself, so it sees the same items that
		// ibayitems holds.
		basket = IbayBasket.Create(basket_pref, ibayitems.Get(), basketList);
	}

	/// <summary>
	/// Removing before adding makes registration idempotent: registering the same delegate twice
	/// still calls it once per event.
	/// </summary>
	public void RegisterEvent(Event eventype, Action act){
		eventacts[(int)eventype] -= act;
		eventacts[(int)eventype] += act;
	}

	public void UnRegisterEvent(Event eventype, Action act){
		eventacts[(int)eventype] -= act;
	}

    #region timer
	/// <summary>
	/// The same remove-then-add pattern as RegisterEvent, so a subscriber receives each tick once.
	/// </summary>
	public void RegisterTimer(Action<float> subs) {
		timeUpdater -= subs;
		timeUpdater += subs;
	}

	public void UnRegisterTimer(Action<float> subs) {
		timeUpdater -= subs;
	}
	#endregion

	/// <summary>
	/// Drops every overdue listing and credits a sale to its seller, then adds a fresh random
	/// batch; i is stepped back after RemoveAt so the element shifted into slot i is not skipped.
	/// </summary>
	private void UpdateDay() {
		int day = Sing<DayCycle>.get.GetDay();
		ibayitems.Change(x => {
			for(int i = 0; i < x.Count; i++) {
				if(x[i].Overdued()) {
					x[i].seller.sells++;
					x.RemoveAt(i);
					i--;
				}
			}
		});
		GenerateRandomItems();
	}

	/// <summary>
	/// Runs two accumulators: one calls the timer subscribers roughly each second with the real
	/// elapsed time, the other fires UpdateDay once timer passes waiter.
	/// </summary>
	private void FixedUpdate() {
		timeupdater += Time.fixedDeltaTime;
		if(timeupdater > 1f) {
			timeUpdater(timeupdater);
			timeupdater = 0f;
		}

		timer += Time.fixedDeltaTime;
		if(timer > waiter) {
			UpdateDay();
			// After the extra refresh, waiter goes back to the long default, so only the next
			// DayUpdate re-arms a short wait.
			waiter = 30000;
			timer = 0;
		}
	}
	private float timer = 0f;
	private float waiter = 30000;

	/// <summary>
	/// Linear search of the template table by item id; returns the template's category, sets textid
	/// to 300 plus that category and templateid to the table index, or returns -1 with both outs at
	/// -1 when no template matches.
	/// </summary>
	public int GetCategory(Item itm, out int textid, out int templateid) {
		textid = -1;
		templateid = -1;
		for(int i = 0; i < itemTemplates.Length; i++){
			if(itemTemplates[i].item.getId == itm.getId){
				textid = 300 + itemTemplates[i].category;
				templateid = i;
				return itemTemplates[i].category;
			}
		}

		return -1;
	}

	public void GenerateRandomItems() {
		// Random.Range with int bounds excludes the upper bound, so 4 to 10 items are requested,
		// capped at the template count.
		int count = Mathf.Clamp(UnityEngine.Random.Range(4, 11), 0, itemTemplates.Length);
		IbayTemplate[] templates = itemTemplates.SelectRandom(count).ToArray();

		ibayitems.Change(x => {
			for(int i = 0; i < templates.Length; i++) {
				x.Add(new IbayItem(this, templates[i],  Utils.random(sellers)));
			}
		});
		
	}

	/// <summary>
	/// Returns the first offer with the given shipping code that has not been sent yet, or null.
	/// </summary>
	public SellItem FindSellItemCode(string code) {
		for(int i = 0; i < mySellItems.Count; i++) {
			if(!mySellItems[i].sended && mySellItems[i].GetShipCode() == code)
				return mySellItems[i];
		}

		return null;
	}

	/// <summary>
	/// Unlike FindSellItemCode this matches sent offers too; it returns false when no code matches,
	/// otherwise the result of Send.
	/// </summary>
	public bool SendItem(string shipcode, IbaySold sold) {
		int index = mySellItems.Get().FindIndex(x => x.GetShipCode() == shipcode);
		return index != -1 && mySellItems[index].Send(sold);
	}

	public void PlayShot(AudioClip clip) {
		phone.PlayShot(clip);
	}

	public void PlayShot(AudioClip clip, float volume) {
		phone.PlayShot(clip, volume);
	}

	/// <summary>
	/// Stores the fine, raises a phone notification without sound and adds it to the notifications
	/// page.
	/// </summary>
	public void AddFine(IbayFine fine) {
		fines.Change(x => x.Add(fine));
		Notify(Language.ReadSentence(67, true), Language.ReadSentence(21, true), false);
		getNotify.AddFineNotify(fine);
	}

	public void RemoveSellItem(SellItem item) {
		item.Remove();
		mySellItems.Change(x => x.Remove(item));
	}

	/// <summary>
	/// A delivered item is removed from the purchases only when Take succeeds; otherwise nothing
	/// changes.
	/// </summary>
	public void TakeDeliveredItem(IbayItem item) {
		if(!item.Take())
			return;
		item.Remove();
		buyedItems.Remove(item);
	}

	/// <summary>
	/// Price is the largest dimension times 7, rounded and clamped to 2..12; for example size (0.5,
	/// 1.2, 0.3) gives 8.4, so 8.
	/// </summary>
	public int CalculateDeliveryPrice(Vector3 size) {
		return Mathf.Clamp(Mathf.RoundToInt(Mathf.Max(size.x, size.y, size.z) * 7), 2, 12);
	}

	public PersonalData personalData {
		get => new PersonalData(mySells, myrating);
	}

	public static Color ratingColor {
		get => new Color(1, 0.7f, 0);
	}

	/// <summary>
	/// Keeps an existing seller array when it has more than two entries; otherwise it installs the
	/// fixed pool of name ids with their ratings.
	/// </summary>
	private void InitSellers() {
		if(sellers != null && sellers.Length > 2)
			return;

		sellers = new Seller[] {
		new Seller(600, 4.2f),
		new Seller(601, 3.2f),
		new Seller(602, 2.9f),
		new Seller(603, 4.1f),
		new Seller(604, 3.7f),
		new Seller(605, 4.4f),
		new Seller(606, 3.9f),
		new Seller(607, 3.7f),
		new Seller(608, 2.7f),
		new Seller(609, 4.6f),
		new Seller(610, 3.6f),
		new Seller(611, 3.2f),
		new Seller(612, 4f),
		new Seller(613, 3f),
		new Seller(614, 4.2f),
		new Seller(615, 3.4f),
		new Seller(616, 3.1f),
		new Seller(617, 3.6f),
		new Seller(618, 2.8f),
		new Seller(619, 2.6f),
		new Seller(620, 2.8f),
		new Seller(621, 3.4f)
		};
	}

	/// <summary>
	/// Splits 0..1 into equal steps, one per state other than NonWorking, and returns the bounds
	/// for the given state; with five enum members the step is 0.25 and state value 2 gives [0.25,
	/// 0.5], while NonWorking gives [0, 0].
	/// </summary>
	public static float[] GetInterval(ItemState state) {
		if(state == ItemState.NonWorking)
			return new float[2];
		System.Array arr = System.Enum.GetValues(typeof(ItemState));
		float step = 1f / (arr.Length - 1);
		return new float[]{step * (((int)state) - 1), step * ((int)state)};
	}

	/// <summary>
	/// Maps durability to a state: the value is clamped, lowered by 0.01 and returns NonWorking
	/// when the result is at most 0.01, so any input up to 0.02 counts as broken.
	/// </summary>
	public static ItemState GetState(float durab) {
		System.Array arr = System.Enum.GetValues(typeof(ItemState));
		float step = 1f / (arr.Length - 1);
		durab = Mathf.Clamp01(durab);
		// The subtraction keeps full durability inside the enum: with five members and step 0.25,
		// input 1 becomes 0.99, giving index 3 plus 1, the last value, instead of 4 plus 1, which
		// is out of range.
		durab -= 0.01f;
		if(durab <= 0.01f)
			return ItemState.NonWorking;
		return (ItemState)arr.GetValue(((int)(durab / step)) + 1);
	}

	public static Color likeColor = new Color(1, 0.35f, 0.35f);

	public static Color delivered = new Color(0.18f, 0.71f, 0.05f);
	public static Color ontheway = new Color(0.78f, 0.7f, 0.1f);
    
	public void Notify(string text, string sender, bool sounded){
		phone.Notify(this, text, sender, sounded);
	}

	/// <summary>
	/// Ratio of the item's worth to the asking price, where worth is durability times the normal
	/// price but never below the minimum price; for example durability 0.5, normal price 100,
	/// minimum 30 and price 40 give 50 / 40 = 1.25.
	/// </summary>
	public static float DurabilityMatch(IbaySold solder, int price) {
		return Mathf.Max(solder.Durability() * solder.normalPrice, solder.minPrice) / price;
	}

	/// <summary>
	/// Order matters: items enter the purchases and leave the listings in a single Change before
	/// each is told it was bought.
	/// </summary>
	public void AddBuyedItems(IbayItem[] range) {
		buyedItems.AddRange(range);
		ibayitems.Change(x => range.Modify(y => x.Remove(y)));
		range.Modify(x => x.BuyByOwn());
	}

	/// <summary>
	/// With no sales the result is 0.5; it moves toward a rating-based value between 0.1 and 1 as
	/// sales approach ten. For example, 5 sales and rating 4 give 0.5 and 0.82, so 0.66.
	/// </summary>
	public float SellingPower() {
		float workPerf = Mathf.Clamp01(mySells / 10f);
		float performance = myrating / maxRatingValue;
		return Mathf.Lerp(0.5f, Mathf.Lerp(0.1f, 1f, performance), workPerf);
	}

	public Sprite notifyImage {
		get => ico;
	}

	public string header {
		get => "Ibay";
	}

	public Save.Saver saver {
		get => m_saver;
	}

	/// <summary>
	/// Sellers are set up before the first batch is generated, because each new listing draws a
	/// seller from the pool.
	/// </summary>
	private void Start() {
		InitSellers();
		Sing<DayCycle>.get.RegisterSelf(this);
		lowpanel = window.transform.Find("lowpanel");
		finder = lowpanel.Find("finder").GetComponent<label>();
		profile = lowpanel.Find("profile").GetComponent<label>();
		notific = lowpanel.Find("notific").GetComponent<label>();
		sells = lowpanel.Find("sells").GetComponent<label>();
		pageFind = window.transform.Find("pageFind").GetComponent<PageFind>();
		pageProfile = window.transform.Find("pageProfile");
		pageSells = window.transform.Find("pageSells");
		pageNotify = window.transform.Find("pageNotify");
		// The labels and pages are paired by array index, so these two arrays must stay in the
		// same order.
		label[] ls = new label[] {
			finder,
			profile,
			notific,
			sells
		};
		Transform[] corresponds = new Transform[] {
			pageFind.transform,
			pageProfile,
			pageNotify,
			pageSells
		};
		// Clicking a tab greys every tab icon and hides every page, then turns the clicked icon
		// blue and shows only its page.
		ls.Modify((x, id) => {
			x.OnClick.AddListener(() => {
				ls.Modify((y, i) => {
					y.transform.GetChild(0).GetComponent<Image>().color = new Color(0.44f, 0.44f, 0.44f);
					corresponds[i].gameObject.SetActive(false);
				});
				x.transform.GetChild(0).GetComponent<Image>().color = Color.blue;
				corresponds[id].gameObject.SetActive(true);
			});
		});
		GenerateRandomItems();
	}

	/// <summary>
	/// Unregisters from the day cycle only when a DayCycle instance is still returned.
	/// </summary>
	private void OnDestroy() {
		DayCycle dayCycle = Sing<DayCycle>.get;
		if(dayCycle != null)
			dayCycle.UnRegisterSelf(this);
	}

	#region Day
	/// <summary>
	/// Each new day adds listings at once and schedules one more batch 100 to 399 seconds later
	/// through FixedUpdate.
	/// </summary>
	public void DayUpdate(int day) {
		timer = 0;
		GenerateRandomItems();
		waiter = UnityEngine.Random.Range(100, 400);
	}
	#endregion
    
	/// <summary>
	/// A copy of the sales count and rating taken when personalData is read.
	/// </summary>
	public struct PersonalData {
		public int mySells;
		public float myRating;
		public PersonalData(int msls, float myrt) {
			mySells = msls;
			myRating = myrt;
		}
	}
}
