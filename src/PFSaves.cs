/*
 * Shows the listings the player has liked. The list is rebuilt on Open and, while the panel is
 * active, whenever the listings change. Clicking a row opens the item description and rebuilds
 * this list when that panel closes, so an item unliked there disappears from here.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class PFSaves : MonoBehaviour {
	private Ibay main;

	public event System.Action onexit = () => { };
	public label exit;
	public Transform pivot;
	public GameObject prodPref;

	private void Awake() {
		main = GetComponentInParent<Ibay>();
		exit.OnClick.AddListener(() => {
			Exit();
			main.PlayShot(PhoneSounds.CloseWindow);
		});
	}

	private void Start() {
		// The check skips rebuilding while the panel is hidden; Open rebuilds anyway.
		main.RegisterEvent(Ibay.Event.ItemsChanged, () => {
			if(!gameObject.activeSelf)
				return;
			UpdateLabel();
		});
	}

	private void Exit() {
		Sing<Phone>.get.ShutDown(gameObject);
		onexit();
		onexit = () => { };
	}

	private void UpdateLabel() {
		pivot.Edit((x, y) => Destroy(x.gameObject));
		// Only items still listed are shown, so liked items that expired or were bought drop out.
		IbayItem[] items = main.ibayitems.Get().Where(x => x.liked).ToArray();
		for(int i = 0; i < items.Length; i++) {
			IbayItem itm = items[i];
			GameObject inst = Instantiate(prodPref, pivot);
			inst.SetActive(true);
			inst.transform.Find("using").GetComponent<Text>().text = itm.description;
			inst.transform.Find("price").GetComponent<Text>().text = itm.price.ToString() + "$";
			inst.transform.Find("name").GetComponent<Text>().text = itm.name;
			inst.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = itm.image;
			label lbl = inst.GetComponent<label>();
			lbl.OnClick.AddListener(() => {
				// UpdateLabel is subscribed after Open because the descriptor's Open resets its
				// onexit and would discard an earlier subscription.
				main.descriptor.Open(itm);
				main.descriptor.onexit += UpdateLabel;
			});
		}
	}

	public void Open() {
		onexit = () => { };
		gameObject.SetActive(true);
		transform.SetAsLastSibling();
		UpdateLabel();
	}
}
