/*
 * Runs the in-world price menu of a vending machine. Looking at it within 1.6 units enables a
 * CameraMover; once the camera moves in, the machine rescans its stock and, after a delay through
 * Utils.LateStart, the canvas shows one row per product. Clicking a row opens a settings page
 * whose buttons edit currentProduct's price through the machine's MenuHelper. Escape disables the
 * mover, and the canvas hides once the camera has moved back.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class VendingMachineMenu : Raycast {
	private ItemHighlight highlighter;
	private const float distance = 1.6f;
	private CameraMover camMover;
	private AnimationCurve curve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
	[SerializeField] private Camera cam;
	[SerializeField] private Canvas canvas;
	private VendingMachine machine;
	[SerializeField] private GameObject prdPref;
	private VendingMachine.MenuHelper.Products currentProduct;
	public override void OnRaycast(float dist) {
		if(dist > distance) return;
		camMover.Enable();
	}
	private Transform productsPage;
	private Transform productSettingsPage;
	private Text amount;
	private Text price;

	[SerializeField]
	private void LoadProductsPage(){
		productsPage.gameObject.SetActive(true);
		productSettingsPage.gameObject.SetActive(false);
		var trans = prdPref.transform.parent;
		// Starts at 1 so the first child under the row parent is kept while older rows are
		// destroyed.
		for(int i = 1; i < trans.childCount; i++){
			GameObject.Destroy(trans.GetChild(i).gameObject);
		}
		var products = machine.menuHelper.GetProducts();
		for(int i = 0; i < products.Length; i++) {
			// ind copies i so each click delegate keeps its own row index rather than the loop
			// variable shared by every iteration.
			int ind = i;
			var p1 = GameObject.Instantiate(prdPref.gameObject, prdPref.transform.parent);
			p1.SetActive(true);
			var l1 = p1.GetComponent<label>();
			p1.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(products[i].name, true);
			p1.transform.GetChild(1).GetComponent<Text>().text = products[i].price + Money.currency;
			p1.GetComponent<label>().OnClick.AddListener(delegate {
				LoadProductSettingsPage(products[ind]);
			});
		}
	}
	private void LoadProductSettingsPage(VendingMachine.MenuHelper.Products product){
		productsPage.gameObject.SetActive(false);
		productSettingsPage.gameObject.SetActive(true);
		currentProduct = product;
		// count and price come from the GetProducts snapshot, while the buttons below read the
		// live price by id.
		amount.text = Language.ReadSentence(8853, true) + product.count;
		price.text = Language.ReadSentence(8854, true) + product.price + Money.currency;
	}
	private void Start() {
		machine = GetComponentInParent<VendingMachine>();
		productsPage = canvas.transform.GetChild(0).GetChild(1);
		productSettingsPage = canvas.transform.GetChild(0).GetChild(2);

		productsPage.transform.GetChild(1).GetComponent<label>().OnClick.AddListener(delegate {
			machine.menuHelper.ResetAllPrices();
			Utils.LateStart(1, () => LoadProductsPage());
		});

		// amount and price are found inside a deferred callback, so they stay null until it runs.
		Utils.LateStart(1, () => {
			amount = productSettingsPage.Find("amount").GetComponent<Text>();
			price = productSettingsPage.Find("price").GetComponent<Text>();
			productSettingsPage.Find("right").GetComponent<label>().OnClick.AddListener(delegate {
				int sum = 1;
				// Holding LeftShift changes the step from 1 to 5.
				if(Input.GetKey(KeyCode.LeftShift)) sum = 5;
				var p1 = machine.menuHelper.GetPrice(currentProduct.id) + sum;
				machine.menuHelper.SetPrice(currentProduct.id, p1);
				price.text = Language.ReadSentence(8854, true) + p1 + Money.currency;
			});
			productSettingsPage.Find("left").GetComponent<label>().OnClick.AddListener(delegate {
				int sum = 1;
				if(Input.GetKey(KeyCode.LeftShift)) sum = 5;
				var p1 = machine.menuHelper.GetPrice(currentProduct.id) - sum;
				// A price never drops below 1: at 3 with Shift held, 3 - 5 = -2 becomes 1.
				if(p1 < 1) p1 = 1;
				machine.menuHelper.SetPrice(currentProduct.id, p1);
				price.text = Language.ReadSentence(8854, true) + p1 + Money.currency;
			});
			productSettingsPage.Find("return").GetComponent<label>().OnClick.AddListener(delegate {
				// Restores the default from ProductInfo's static table and shows the value read
				// back.
				machine.menuHelper.ResetPrice(currentProduct.id);
				price.text = Language.ReadSentence(8854, true) + machine.menuHelper.GetPrice(currentProduct.id) + Money.currency;
			});
			productSettingsPage.Find("back").GetComponent<label>().OnClick.AddListener(delegate{
				LoadProductsPage();
			});
		});
		highlighter = gameObject.AddComponent<ItemHighlight>();

		highlighter.SetData(distance, new ItemDescriptor.Code[] {
			new ItemDescriptor.Code(184, "Interact")
		}, CursorType.Computer, manualtags);
		
		camMover = new CameraMover(this, cam, curve);
		var loader = Sing<GlobalLoader>.get;
		// Escape disables the camera mover; the second delegate reports whether the mover is
		// active.
		loader.WantEscape(this, delegate {
			camMover.Disable();
		}, delegate {
			return camMover.active;
		}, false, 0);
		camMover.onCamMove += delegate {
			machine.UpdateContent();
			Utils.LateStart(2, () => {
				canvas.gameObject.SetActive(true);
				LoadProductsPage();
			});
		};
		camMover.onCamMoveBackFinally += delegate () {
			canvas.gameObject.SetActive(false);
		};
	}
}
