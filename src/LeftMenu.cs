/*
 * Runs a three-slot side menu (phone, wallet, card) opened and closed with keys 1–3 or Set. Set
 * decides between opening and closing, runs the phone's side effects through OnActivate, then
 * calls UpdateLabel. UpdateLabel swaps the icon and text, animates the holder's fill and asks
 * UpdateItem to slide the matching child of lefth_t in or out. The slide coroutines hand off to
 * each other through lastindex. While a timed lock from PlayAnim or LockForTime runs, Set does
 * nothing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LeftMenu : MonoBehaviour
{
	Sprite[] icos;
	public Transform lefth_t;
	public Image leftholder;
	public Image ico;
	public Text text;
	public AnimationCurve curve;
	/// <summary>
	/// Rest local positions and euler angles of each child of lefth_t, in child order; both slide
	/// coroutines move relative to these.
	/// </summary>
	Vector3[] startposes, startrots;

	public int currentid { get { return lastindex; } }
	public event System.Action OnPhoneHide = () => { };
	public event System.Action OnPhoneShow = () => { };

	void SetStartPoses()
	{
		int count = lefth_t.childCount;
		startposes = new Vector3[count];

		for (int i = 0; i < count; i++)
			startposes[i] = lefth_t.GetChild(i).localPosition;

		startrots = new Vector3[count];
		startrots.Modify((x, y) => startrots[y] = lefth_t.GetChild(y).localEulerAngles);
	}

	/// <summary>
	/// The animator is enabled only for the lock's duration. onend runs after it is disabled again,
	/// and midact runs halfway through.
	/// </summary>
	public void PlayAnim(string trigger, float duration, System.Action<LeftMenu> onend, System.Action<LeftMenu> midact = null)
	{
		if (lockfortime.started) return;

		anim.enabled = true;
		anim.SetTrigger(trigger);

		LockForTime(duration, (x) =>
		{
			anim.enabled = false;
			onend(this);
		}, midact);
	}
	public void Lock(bool state)
	{
		isLocked = state;
	}
	/// <summary>
	/// Waits half of time in real seconds, calls midact, waits the other half, ends the lock and
	/// then calls act. For a time of 1, midact fires at 0.5 s. Calling this while the lock runs
	/// does nothing.
	/// </summary>
	public void LockForTime(float time, System.Action<LeftMenu> act, System.Action<LeftMenu> midact = null)
	{
		if (lockfortime.started) return;
		lockfortime.StartCoroutine(Process());

		IEnumerator Process()
		{
			yield return new WaitForSecondsRealtime(time / 2f);
			midact?.Invoke(this);
			yield return new WaitForSecondsRealtime(time / 2f);
			lockfortime.EndCoroutine();
			act(this);
		}
	}

	private SingleCoroutine lockfortime;
	public Animator anim;
	Player pl;

	void Awake()
	{
		pl = Sing<Player>.get;
		lockfortime = new SingleCoroutine(this);
		SetStartPoses();
	}
	void Start()
	{
		icos = new Sprite[3];
		icos[0] = Resources.Load<Sprite>("Icons/phone");
		icos[1] = Resources.Load<Sprite>("Icons/wallet");
		icos[2] = Resources.Load<Sprite>("Icons/card");
	}
	void OnEnable()
	{
		ResetAll();
	}
	/// <summary>
	/// Runs on every enable, so the menu always starts closed: empty holder, no current item, no
	/// running slides or fills.
	/// </summary>
	void ResetAll()
	{
		StopAllCoroutines();
		corut = null;
		leftholder.fillAmount = 0f;
		lastindex = -1;
		locked = false;
		lockfortime.Reset();
	}
	/// <summary>
	/// Index of the open item, or -1 for none. Set changes it only after UpdateLabel has run, so
	/// UpdateItem still sees the previous item.
	/// </summary>
	int lastindex = -1;
	bool locked = false;
	private void ShowItm(int index)
	{
		StartCoroutine(ShowItem(index, lefth_t.GetChild(index), 0.4f));
	}
	private void HideItm(int index)
	{
		StartCoroutine(HideItem(index, lefth_t.GetChild(index), 0.4f));
	}

	public void Set(int index)
	{
		if (lockfortime.started) return;
		Set(index, RequestText(index));
	}
	private string RequestText(int index)
	{
		switch (index)
		{
			case 0:
				return "Phone";
			case 1:
				return Sing<Money>.get.GetWalletMoney();
			case 2:
				return Sing<Money>.get.GetCardMoney();
			default:
				return "";
		}
	}
	/// <summary>
	/// If index is already open, the first Set closes it and the second reopens it with fresh text.
	/// Otherwise only the second Set runs, and it opens the item.
	/// </summary>
	public void UpdateCurrentItem(int index)
	{
		if (lastindex == index) Set(index, RequestText(index));
		Set(index, RequestText(index));
	}

	/// <summary>
	/// Switching from 0 to 2 hides 0, and HideItem then shows 2 because lastindex is 2 by then.
	/// Opening from -1 shows the item directly. Closing hides it, and no show follows because
	/// lastindex is -1.
	/// </summary>
	void UpdateItem(int index)
	{
		if (locked) return;

		if (lastindex != index)
		{
			if (lastindex != -1)
				HideItm(lastindex);
			else ShowItm(index);
		}
		else HideItm(index);
	}
	IEnumerator ShowItem(int index, Transform t, float time)
	{
		locked = true;
		float timer = 0f;
		t.transform.gameObject.SetActive(true);

		t.transform.localEulerAngles = startrots[index];
		// Starts 0.6 units below rest and eases up along shCurve using scaled time.
		t.transform.localPosition = (Vector3.up * -0.6f) + startposes[index];
		while (timer < time)
		{
			timer += Time.deltaTime;
			float progress = timer / time;
			t.transform.localPosition = Vector3.Lerp((Vector3.up * -0.6f) + startposes[index], startposes[index], shCurve.Evaluate(progress));
			yield return null;
		}
		t.transform.localPosition = startposes[index];
		locked = false;

		// If another item was chosen during the slide, this one slides back down.
		if (lastindex != index)
		{
			HideItm(index);
		}
	}
	IEnumerator HideItem(int index, Transform t, float time)
	{
		locked = true;

		float timer = 0f;

		t.transform.localEulerAngles = startrots[index];
		t.transform.localPosition = startposes[index];
		while (timer < time)
		{
			timer += Time.deltaTime;
			float progress = timer / time;
			t.transform.localPosition = Vector3.Lerp(startposes[index], (Vector3.up * -0.5f) + startposes[index], shCurve.Evaluate(progress));
			yield return null;
		}
		t.transform.localPosition = (Vector3.up * -0.5f) + startposes[index];
		t.transform.gameObject.SetActive(false);
		locked = false;

		if (lastindex != -1)
		{
			ShowItm(lastindex);
		}
	}

	Coroutine corut = null;
	/// <summary>
	/// Opening fills from 0 along curve(progress). Closing starts the timer at (1 - fillAmount) *
	/// time. With a fill of 0.25 and a time of 0.4, the timer starts at 0.3, so progress begins at
	/// 0.75. Unscaled time keeps the fill moving at a timeScale of 0.
	/// </summary>
	IEnumerator AnimateCorut(float time, bool close)
	{
		float deltatime = 0f;
		if (close) deltatime = (1f - leftholder.fillAmount) * time;
		else leftholder.fillAmount = 0f;
		while (deltatime < time)
		{
			deltatime += Time.unscaledDeltaTime;
			float progress = deltatime / time;
			if (!close) leftholder.fillAmount = curve.Evaluate(progress);
			else leftholder.fillAmount = curve.Evaluate(1f - progress);
			yield return null;
		}
		corut = null;
		leftholder.fillAmount = 1f;
		if (close) leftholder.fillAmount = 0f;
	}
	void UpdateLabel(int index, int code, bool close)
	{
		UpdateLabel(index, Language.ReadSentence(code, true), close);
	}
	void UpdateLabel(int index, string text, bool close)
	{
		if (corut != null)
		{
			StopCoroutine(corut);
			corut = null;
		}
		ico.sprite = icos[index];
		this.text.text = text;
		corut = StartCoroutine(AnimateCorut(0.4f, close));
		UpdateItem(index);
	}
	public void UpdateText(int id, string tx)
	{
		if (currentid == id)
		{
			text.text = tx;
		}
	}
	public void Hide()
	{
		if (lastindex == -1) return;
		Set(lastindex, RequestText(lastindex));
	}
	/// <summary>
	/// Only slot 0 has side effects. Opening marks the cursor and player busy with the phone,
	/// freezes walking, hides the cursor and raises OnPhoneShow. Closing undoes each step and
	/// raises OnPhoneHide.
	/// </summary>
	void OnActivate(int index, bool close)
	{
		switch (index)
		{
			case 0:
				if (close)
				{
					CursorData.Free("phone");
					Singleton<Player>.get.busier.Free(ItemBusy.Phone);
					Sing<Player>.get.walkAnim.SetTrigger("unfreeze");
					Singleton<CursorFade>.get.Fade(CursorType.Default, 0.1f);
					OnPhoneHide?.Invoke();
				}
				else
				{
					CursorData.Busy("phone");
					Singleton<Player>.get.busier.Busy(ItemBusy.Phone);
					Sing<Player>.get.walkAnim.SetTrigger("freeze");
					Singleton<CursorFade>.get.Fade(CursorType.Empty, 0.1f);
					OnPhoneShow?.Invoke();
				}
				break;
		}
	}
	private void Set(int index, string text)
	{
		if (lockfortime.started) return;

		bool close = lastindex == index;
		if (lastindex != -1 && !close) OnActivate(lastindex, true);

		UpdateLabel(index, text, close);
		OnActivate(index, close);
		if (!close)
		{
			lastindex = index;
		}
		else lastindex = -1;
	}

	bool isLocked = false;
	void Update()
	{
		// Input is ignored during a dialog or computer use, or after Lock(true). With else-if, at
		// most one key is handled per frame.
		if (pl.busier.IsBusy(ItemBusy.Dialog, ItemBusy.Computer) || isLocked) return;

		if (Input.GetKeyDown(KeyCode.Alpha1))
		{
			Set(0, RequestText(0));
		}
		else if (Input.GetKeyDown(KeyCode.Alpha2))
		{
			Set(1, RequestText(1));
		}
		else if (Input.GetKeyDown(KeyCode.Alpha3))
		{
			Set(2, RequestText(2));
		}
	}
	public const int chc = 3;

	public AnimationCurve shCurve;
}
