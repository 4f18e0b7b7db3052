/*
 * Lists the marketplace reviews in a panel, newest first, since entries are built from the end of
 * the list. Each row shows the image, name, product name, star rating, date and text, and the list
 * is rebuilt every time Open is called.
 */
using UnityEngine;
using UnityEngine.UI;

public class PFReviews : MonoBehaviour {
	private Ibay main;
	public label exit;
	public GameObject reviewPref;
	public Transform pivot;

	private void Awake() {
		main = GetComponentInParent<Ibay>();
		exit.OnClick.AddListener(() => {
			Exit();
			main.PlayShot(PhoneSounds.CloseWindow);
		});
	}

	/// <summary>
	/// Hides the panel, then fires onexit and resets it to an empty action so each subscriber runs
	/// once.
	/// </summary>
	private void Exit() {
		Sing<Phone>.get.ShutDown(gameObject);
		onexit();
		onexit = () => { };
	}

	private void UpdateLabel() {
		// Existing rows are destroyed before rebuilding so each Open shows only the current
		// reviews.
		pivot.Edit((x, y) => Destroy(x.gameObject));
		for(int i = main.reviews.Count - 1; i >= 0; i--) {
			Review rv = main.reviews[i];
			GameObject inst = Instantiate(reviewPref, pivot);
			inst.SetActive(true);
			inst.transform.GetChild(0).GetChild(0).GetComponent<RawImage>().texture = rv.image;
			inst.transform.Find("name").GetComponent<Text>().text = Language.ReadSentence(rv.name, true);
			inst.transform.Find("sellerName").GetComponent<Text>().text = rv.prodName;
			Rater rt = new Rater(inst.transform.Find("rating"));
			rt.SetRating(rv.rating);
			inst.transform.Find("data").GetComponent<Text>().text = rv.dat.sData;
			inst.transform.Find("descr").GetComponent<Text>().text = Language.ReadSentence(rv.reviewtext, true);
		}
	}

	public event System.Action onexit;
	/// <summary>
	/// Open gives onexit an empty delegate before anything can subscribe, so subscribers must be
	/// added after this call.
	/// </summary>
	public void Open() {
		gameObject.SetActive(true);
		onexit = () => { };
		transform.SetAsLastSibling();
		UpdateLabel();
	}
}
