/*
 * Shows the list of categories in a panel and reports the chosen one to a caller. Open rebuilds
 * one entry per category, and clicking an entry invokes the callback with the category and its
 * index and then closes the panel. Closing through the exit button plays a sound and skips the
 * callback.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class PFCategories : MonoBehaviour {
	private Ibay main;

	public GameObject categPref;
	public Transform pivot;
	public label exit;

	public event Action onexit = () => { };
	public void Open(Category[] categories, Action<Category, int> callback) {
		// Clearing onexit here means subscribers added before Open are dropped; callers subscribe
		// after opening.
		onexit = () => { };
		transform.SetAsLastSibling();
		gameObject.SetActive(true);
		pivot.Edit((x, y) => {
			Destroy(x.gameObject);
		});
		// Entries are rebuilt from scratch; the index passed to the callback is the position in
		// the array given to Open.
		categories.Modify((x, id) => {
			GameObject inst = Instantiate(categPref, pivot);
			inst.SetActive(true);
			inst.transform.GetChild(0).GetChild(0).GetComponent<Image>().sprite = x.texture;
			inst.transform.GetChild(1).GetComponent<Text>().text = Language.ReadSentence(x.name, true);
			label lbl = inst.GetComponent<label>();
			lbl.OnClick.AddListener(() => {
				if(callback != null)
					callback(x, id);
				Exit();
			});
		});
	}

	/// <summary>
	/// Hides the panel through the phone, then fires and clears onexit, so each subscriber runs at
	/// most once.
	/// </summary>
	private void Exit() {
		Sing<Phone>.get.ShutDown(gameObject);
		onexit();
		onexit = () => { };
	}

	private void Awake() {
		main = GetComponentInParent<Ibay>();
		exit.OnClick.AddListener(() => {
			Exit();
			main.PlayShot(PhoneSounds.CloseWindow);
		});
	}

	[Serializable]
	public struct Category {
		public Sprite texture;
		public int name;
		public Category(Sprite texture, int name){
			this.texture = texture;
			this.name = name;
		}
	}
}
