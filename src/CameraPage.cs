/*
 * Drives a phone camera screen. Awake finds the parent PhoneCamera and PhonePhotos, then wires the
 * buttons and the shot and capture events; Start adds the image-list listener and the home
 * handler. The capture button starts a camera session, and while capturing, scroll input changes
 * the zoom and the label is refreshed. Each shot flies a copy of the photo into the gallery icon,
 * which then shows the newest image, or nullphoto when there are none.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CameraPage : MonoBehaviour {
	private PhoneCamera phonecam;
	private PhonePhotos phphotos;

	public RawImage imageIco;

	public label button;

	private Phone phone;

	public Text zoom;

	public label lightning;
	public Image lightIco;
	public Color icoencolor;
	private Color icostcol;

	public RawImage photoanimer;
	private Vector3 phanimst;
	public Texture2D nullphoto;

	private SingleCoroutine panimcorut;
	private AnimationCurve animcurve;
	
	private ParentedWindow prtWind;

	/// <summary>
	/// Moves the photo from its start spot to the gallery icon, whose position is converted into
	/// photoanimer's parent space so both Lerp ends use the same local coordinates. Scale falls
	/// from 1 to 0.13 as the eased value goes from 0 to 1; for example, 0.5 gives 0.565.
	/// </summary>
	private System.Collections.IEnumerator photoAnimate(float time) {
		var rect = photoanimer.GetComponent<RectTransform>();
		rect.transform.localPosition = phanimst;
		rect.transform.localScale = new Vector3(1, 1, 1);
		float timer = 0;
		Vector3 tg = photoanimer.transform.parent.transform.InverseTransformPoint(imageIco.transform.position);
		while (timer < time) {
			timer += Time.deltaTime;
			float delta = animcurve.Evaluate(timer / time);
			rect.transform.localPosition = Vector3.Lerp(phanimst, tg, delta);
			rect.localScale = new Vector3(1, 1, 1) * ((1f - delta) * 0.87f + 0.13f);
			yield return null;
		}
		photoanimer.gameObject.SetActive(false);
		panimcorut.EndCoroutine();
	}

	private void AnimatePhoto(Texture2D tex) {
        photoanimer.texture = tex;
		photoanimer.gameObject.SetActive(true);
		panimcorut.StartCoroutine(photoAnimate(0.32f), () => UpdateImageIco());
	}

    private void UpdateImageIco() {
		// Crops the icon by the larger side. A 640 wide, 480 high image gives mwh 640, a uvRect
		// position of (0.125, 0) and a size of (0.75, 1).
		Texture2D image = phonecam.allImages.Count <= 0 ? nullphoto : phonecam.allImages[phonecam.allImages.Count - 1].texture;
		imageIco.texture = image;
		float mwh = Mathf.Max(image.height, image.width);
		imageIco.uvRect = new Rect(new Vector2((1f - image.height / mwh) / 2f, (1f - image.width / mwh) / 2f),
		new Vector2(image.height / mwh, image.width / mwh));
	}

	private void UpdateLightning() {
		lightIco.color = phonecam.light_enabled ? icoencolor : icostcol;
	}

	private void OnHome() {
        prtWind.Close();
    }

	private void Start() {
		// Refreshes the icon when the image list changes, except while this page is inactive or
		// phonecam.SessStart is set.
		phonecam.allImages.Register(x => { if (!gameObject.activeSelf) return; if (!phonecam.SessStart)UpdateImageIco(); });
		phone.home += OnHome;
	}
    
	private void Awake() {
		prtWind = new ParentedWindow(transform);
		phphotos = GetComponentInParent<PhonePhotos>();
		animcurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
		// The start position and the resting icon colour are read here, before animation or light
		// toggling changes them, because both are reused as baselines later.
		phanimst = photoanimer.transform.localPosition;
		panimcorut = new SingleCoroutine(this);
		icostcol = lightIco.color;
		phonecam = GetComponentInParent<PhoneCamera>();
		phone = Sing<Phone>.get;
		phonecam.OnShot += AnimatePhoto;
		lightning.OnClick.AddListener(() => { phonecam.CamLight(!phonecam.light_enabled); UpdateLightning(); });
		button.OnClick.AddListener(() => { Capture(); });
		imageIco.GetComponent<Rawlabel>().OnClick.AddListener(() => { phphotos.ShowPhotos(prtWind); });
		phonecam.DuringCapture += Zooming;
    }

	private void Zooming() {
		phonecam.Zoom(phonecam.zoom_value + Input.GetAxis("Mouse ScrollWheel") * Time.smoothDeltaTime * 100f);
		UpdateZoom();
	}

    private void UpdateZoom() {
        // Scales zoom_value by 4, rounds to one decimal and adds 1, so zoom_value 0.5 shows 3x and
        // 0 shows 1x.
        zoom.text = (1d + System.Math.Round(phonecam.zoom_value * 4f, 1)).ToString() + "x";
    }
    private void OnEnable() {
        UpdateZoom();
        UpdateLightning();
        UpdateImageIco();
    }

	private void Capture() {
		phonecam.StartSession();
	}
}
