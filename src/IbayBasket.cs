/*
 * Keeps a basket button's notify marker in step with a shared item list. Create binds the click to
 * open the basket and re-check the marker on exit, and Update shows the marker only while some
 * item is inBasket.
 */
using System.Collections.Generic;
using UnityEngine;

public struct IbayBasket {
	private Transform notifier;
	private List<IbayItem> items;
	private label main;
	private PF_Basket basket;
	private bool inited;
	public static IbayBasket Create(Transform t, List<IbayItem> items, PF_Basket basket) {
		IbayBasket bask = new IbayBasket();
		bask.notifier = t.Find("notify");
		bask.items = items;
		bask.main = t.GetComponent<label>();
		bask.main.OnClick.RemoveAllListeners();
		bask.main.OnClick.AddListener(() => {
			basket.Open();
			basket.onexit += bask.Update;
		});
		bask.basket = basket;
		bask.inited = true;
		return bask;
	}

	public void Update() {
		// A default-constructed value has inited false, so Update does nothing on it.
		if (!inited) return;
		notifier.gameObject.SetActive(false);
		for (int i = 0; i < items.Count; i++) { 
			if (items[i].inBasket) {
				notifier.gameObject.SetActive(true);
				return;
			}
		}
	}
}
