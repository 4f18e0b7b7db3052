/*
 * Base for sellable components. Subclasses supply the name, specifications, delivery price and
 * durability, while the base finds the child Item and its sprite and computes a recommended price.
 * Static helpers pack these values, together with Ibay's category lookup, into a JSON CameraData
 * string and read it back.
 */
using Newtonsoft.Json;
using UnityEngine;

public abstract class IbaySold : MonoBehaviour, Shopitem.IPricer {
	public struct CameraData {
		public int templateId;
		public int normalPrice;
		public int minPrice;
		public string name;
		public int category;
		public float durability;
		public int recprice;
	}

	/// <summary>
	/// TypeNameHandling.All writes $type names into the JSON, and ReferenceLoopHandling.Ignore
	/// skips self-referencing members.
	/// </summary>
	private static JsonSerializerSettings bakeSetts = new JsonSerializerSettings() { ReferenceLoopHandling = ReferenceLoopHandling.Ignore, TypeNameHandling = TypeNameHandling.All };

	public static CameraData ReadCameraData(string serialized) {
		return JsonConvert.DeserializeObject<CameraData>(serialized, bakeSetts);
	}

	public static string PackCameraData(Ibay ibay, IbaySold solder) {
		var data = new CameraData();
		data.name = solder.GetName();
		ibay.GetCategory(solder.item, out data.category, out data.templateId);

		data.durability = solder.Durability();
		data.recprice = solder.CalcRecPrice();
		data.normalPrice = solder.normalPrice;
		data.minPrice = solder.minPrice;
		return JsonConvert.SerializeObject(data, bakeSetts);
	}

	public Sprite image => Sing<GlobalLoader>.get.Draw(item.getId);

	private Item cachedItem;
	public Item item {
		get {
			if (cachedItem == null) {
				cachedItem = GetComponentInChildren<Item>();
			}
			return cachedItem;
		}
	}

	public int normalPrice, minPrice;
	public int shopPrice => normalPrice;

	public int CalcRecPrice() {
		// Scales normalPrice by durability and keeps the result between minPrice and normalPrice.
		// For example, normalPrice 1000, minPrice 300 and durability 0.2 give 300.
		return Mathf.RoundToInt(Mathf.Clamp(normalPrice * Durability(), minPrice, normalPrice));
	}

	public abstract string GetSpecifications();
	public abstract string GetName();
	public abstract int deliveryPrice();

	public abstract float Durability();
}
