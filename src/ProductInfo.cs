/*
 * Keeps per-machine product data: a static default table of price and name per id, built once in
 * the static constructor, and an instance copy holding only the ids passed in. The instance fields
 * are serialized, so edited prices persist. Reset restores every stored id from the default table.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Linq;

[JsonObject(MemberSerialization.OptIn)]
public class ProductInfo {
	private static Dictionary<int, ItemParameters> itemDataGlobal;
	[JsonProperty] private Dictionary<int, ItemParameters> itemData;
	[JsonProperty] private int[] ids;
	public static ItemParameters GetItemDataDefault(int id) => itemDataGlobal[id];
	public bool HasItem(int id) => ids.Contains(id);
	public ItemParameters GetItemData(int id) => itemData[id];
	public void Reset() {
		// Keys are copied to an array first, so the loop does not enumerate the dictionary it
		// writes into.
		foreach(var x in itemData.Keys.Select(x => x).ToArray()) {
			itemData[x] = itemDataGlobal[x];
		}
		
	}
	public struct ItemParameters {
		public int price;
		public int name;
		public ItemParameters(int price, int name) {
			this.price = price;
			this.name = name;
		}
	}
	public void SetItemPrice(int id, int price) {
		// ItemParameters is a struct, so the indexer returns a copy; without writing x back the
		// new price would be lost.
		var x = itemData[id];
		x.price = price;
		itemData[id] = x;
	}
	static ProductInfo() {
		itemDataGlobal = new Dictionary<int, ItemParameters>();
		itemDataGlobal.Add(0, new ItemParameters(3, 6300));
		itemDataGlobal.Add(1, new ItemParameters(5, 6301));
		itemDataGlobal.Add(2, new ItemParameters(4, 6302));
		itemDataGlobal.Add(3, new ItemParameters(6, 6303));
		itemDataGlobal.Add(4, new ItemParameters(8, 6304));
		itemDataGlobal.Add(5, new ItemParameters(4, 6305));
		itemDataGlobal.Add(6, new ItemParameters(9, 6306));
		itemDataGlobal.Add(7, new ItemParameters(3, 6307));
		itemDataGlobal.Add(8, new ItemParameters(3, 6308));
		itemDataGlobal.Add(9, new ItemParameters(3, 6309));
	}
	public ProductInfo(int[] containIds) {
		// A null array leaves ids and itemData unassigned.
		if(containIds == null) return;
		this.ids = containIds;
		this.itemData = new Dictionary<int, ItemParameters>();
		foreach(var x in itemDataGlobal) {
			// Only ids found in both containIds and the default table get entries, though HasItem
			// still reports any id in containIds.
			if(containIds.Contains(x.Key)) {
				this.itemData.Add(x.Key, x.Value);
			}
		}
	}
}
