/*
 * Holds a vending machine's stock, takings and prices. Items inside checkBounds are rescanned into
 * itemList when the door opens or closes, keeping only ids that itemsInfo carries, and buyers
 * query and take from that list. On a new save FirstLaunch builds itemsInfo from the buyItemArray
 * ids. MenuHelper and EducatorData are struct views bound to one machine.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;
using UnityEngine;
using Club.Saves;
using static Club.Saves.Save;

[JsonObject(MemberSerialization.OptIn)]
public class VendingMachine : MonoBehaviour, MoneyGetter.IMoneyGetter, ISaveable {
	private List<Item> itemList = new List<Item>();
	[JsonProperty] public int money = 0;
	[SerializeField] private MeshFilter checkBounds;
	private AudioSource source;
	[SerializeField] private AudioClip fridgeOpenSound;
	[SerializeField] private AudioClip fridgeCloseSound;
	[SerializeField] private AudioClip dropSound;
	public bool doorOpened {
		get => door.opened;
	}
	public void PlayDropSound() {
		source.PlayOneShot(dropSound, 0.1f);
	}
	private DynamicDoor door;
	public struct EducatorData {
		VendingMachine machine;
		public EducatorData(VendingMachine machine) {
			this.machine = machine;
		}
		public bool doorOpened => machine.doorOpened;
		public bool hasItem => machine.itemList.Count > 0;
	}
	/// <summary>
	/// Every copy of this struct holds the same machine, so price edits reach machine.itemsInfo
	/// from any copy.
	/// </summary>
	public struct MenuHelper {
		RefList<Products> prods;
		VendingMachine machine;
		public MenuHelper(VendingMachine machine) {
			this.machine = machine;
			prods = new RefList<Products>(30);
		}
		public void SetPrice(int id, int price) {
			machine.itemsInfo.SetItemPrice(id, price);
		}
		public int GetPrice(int id) {
			return machine.itemsInfo.GetItemData(id).price;
		}
		public void ResetPrice(int id) {
			machine.itemsInfo.SetItemPrice(id, ProductInfo.GetItemDataDefault(id).price);
		}
		public void ResetAllPrices() => machine.itemsInfo.Reset();
		public Products[] GetProducts() {
			prods.Clear();
			int ind = 0;
			var itemList = machine.itemList;
			for(int i = 0; i < itemList.Count; i++) {
				// Groups items by id: with ids 2, 2, 7 the result is id 2 with count 2 and id 7
				// with count 1, prices and names taken from itemsInfo.
				if((ind = prods.FindIndex(x => x.id == itemList[i].getId)) != -1) {
					prods.arr[ind].count++;
				} else {
					var item = itemList[i];
					var dt = machine.itemsInfo.GetItemData(item.getId);
					prods.Add(new Products {
						id = item.getId,
						price = dt.price,
						name = dt.name,
						count = 1
					});
				}
			}
			return prods.ToArray();
		}
		public struct Products {
			public int id;
			public int count;
			public int name;
			public int price;
		}
	}
	/// <summary>
	/// Only the first value of each pair is read here, as the product ids passed to ProductInfo.
	/// </summary>
	public static (int, float)[] buyItemArray = {
		(1, 0.6f),
		(2, 0.5f),
		(4, 0.1f),
		(6, 0.3f),
		(7, 0.5f),
		(8, 0.7f),
		(9, 0.7f)
	};
	public MenuHelper menuHelper {
		get; private set;
	}
	[JsonProperty] private ProductInfo itemsInfo;
	private Saver m_saver;
	public Saver saver {
		get => m_saver;
	}
	private void FirstLaunch() {
		itemsInfo = new ProductInfo(buyItemArray.Select(x => x.Item1).ToArray());
	}
	private void OnLoaded() {
	}
	private void Awake() {
		m_saver = new Saver(this);
		m_saver.OnNewSave += FirstLaunch;
		m_saver.OnLoaded += OnLoaded;
	}
	private void Start() {
		menuHelper = new MenuHelper(this);
		door = GetComponentInChildren<DynamicDoor>();
		source = GetComponent<AudioSource>();
		door.onOpen.AddListener(() => {
			UpdateContent();
			source.PlayOneShot(fridgeOpenSound, 0.18f);
		});
		door.onClose.AddListener(() => {
			UpdateContent();
			source.PlayOneShot(fridgeCloseSound, 0.18f);
		});
	}
	public int GetPrice(int id) {
		return itemsInfo.GetItemData(id).price;
	}
	public bool CanGetItem(int id) {
		// The null check also skips items destroyed since the last scan, since Unity compares
		// destroyed objects equal to null.
		return itemList.FindIndex(x => x != null && x.getId == id) != -1;
	}
	public Item TakeItem(int id) {
		int ind = itemList.FindIndex(x => x != null && x.getId == id);
		if(ind == -1) return null;
		Item returnVal = itemList[ind];
		// The first matching item leaves the list but stays in the scene; the next UpdateContent
		// rebuilds the list from what remains in the box.
		itemList.RemoveAt(ind);
		return returnVal;
	}
	public void UpdateContent() {
		itemList.Clear();
		Bounds bounds = checkBounds.sharedMesh.bounds;
		// The box centre is the mesh bounds centre offset by position without rotation, while the
		// extents scale by localScale and the box turns with the transform.
		Collider[] arr = Physics.OverlapBox(bounds.center + checkBounds.transform.position, Vector3.Scale(bounds.extents, checkBounds.transform.localScale), checkBounds.transform.rotation);
		Item item;
		for(int i = 0; i < arr.Length; i++) {
			item = arr[i].transform.GetComponent<Item>();
			if(item != null && itemsInfo.HasItem(item.getId)) {
				itemList.Add(item);
			}
		}
	}
	public int GetMoney() {
		int val = money;
		// Hands the whole balance to GlobalLoader.CollectMoney, empties it and returns the amount
		// taken.
		Sing<GlobalLoader>.get.CollectMoney(val);
		money = 0;
		return val;
	}
}
