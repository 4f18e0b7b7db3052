/*
 * Runs an in-game desktop for the PC the player sits at. StartComputer takes the disk data, drops
 * apps that appear on more than one disk, builds a desktop icon for each app and sets the
 * wallpaper. Opening an icon registers its window in wnds along with a taskbar PanelApp, and the
 * window's select, exit, rollup and fullscreen events are routed back to handlers here. Installs
 * and removals are queued as WaitData timers and advanced each frame by a GlobalLoader updater.
 * Right-clicks raycast the UI to build a context menu from IContext components. Bought apps are
 * saved as indices into cachedApps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Video;
using System;
using UnityEngine.Rendering.VirtualTexturing;
using Club.Saves;
using Newtonsoft.Json;

/// <summary>
/// With opt-in serialization only members marked JsonProperty are written, which among these
/// members is buyedAppsSaved alone.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class OSInterface : MonoBehaviour, IScreenSizeChanged, ISaveable
{
	// Variables
	private RefList<WindowData> wnds = new RefList<WindowData>(25);
	/// <summary>
	/// Stays null until StartComputer assigns it. UpdateDesktop and FindDiskByApp check for null,
	/// while the other disk accessors assume it is set.
	/// </summary>
	public DiskData[] disks = null;
    /// <summary>
    /// Serves as the lookup table for saved purchase indices. Awake gives each app's window a
    /// back-reference to its wrapper, and entry 1 is the app the notify and select boxes are bound
    /// to.
    /// </summary>
    public DiskData.AppWrapper[] cachedApps;
    public DiskData.WallPaper[] cachedWalls;
	/// <summary>
	/// Holds pending uninstalls. WaitData is a struct, so the update loops change entries through
	/// arr to keep the progress they add.
	/// </summary>
	public RefList<WaitData> deletables = new RefList<WaitData>(25);
	public RefList<WaitData> downloads = new RefList<WaitData>(25);
    /// <summary>
    /// Refilled on load from buyedAppsSaved, with each index looked up in cachedApps.
    /// </summary>
    public List<DiskData.AppWrapper> buyedApps;

	private UIAnimer animer;
	/// <summary>
	/// Holds the per-window state for a registered window. Because it is a struct, every change
	/// must go through wnds.arr[index]; changing a copy would be lost.
	/// </summary>
	public struct WindowData
	{
		public readonly ComputerWindow wnd;
		public readonly WindowNotifier notifier;
		public bool selected;
		public bool rolledup;
		public bool fullscreen;
		public Vector3 position;
		public PanelApp lowApp;
		public UIAnimer.AnimDescriptor animdescr;
		private OSInterface os;
		
		public bool IsPlaying => animdescr != null && animdescr.IsPlaying;

		/// <summary>
		/// Clears a descriptor whose animation has finished. If one is still playing and ignore is
		/// false, it returns false and starts nothing. If ignore is true, it starts the new
		/// animation anyway but still returns false.
		/// </summary>
		public bool Animate(bool ignore, UIAnimer animer, UIAnimer.AnimFunc func, float time, 
			Action<bool> onend = null, bool resetpos = true)
		{
			var ret = true;
			if (animdescr != null) {
				if (!animdescr.IsPlaying) animdescr = null; else {
					if (ignore) ret = false; else return false;
				}
			}
			// A lambda inside a struct cannot capture this, so the window and the OS are copied
			// into locals first.
			var wn = wnd;
			var osf = os;
			animdescr = animer.Animate(wnd.gameObject, func, time, (x) =>
			{
				// The stored entry is found again by its window, because this struct value may be
				// a copy. Clearing animdescr there is what makes IsPlaying false.
				var ind = osf.wnds.FindIndex((y) => y.wnd == wn);
				if (ind != -1) osf.wnds.arr[ind].animdescr = null;
				if (onend != null) onend(x);
			}, resetpos);
			return ret;
		}

		/// <summary>
		/// Passes the selection to the taskbar button, which redraws, and hands all three flags to
		/// the window's notifier.
		/// </summary>
		public void Notify()
		{
			lowApp.selected = selected;
			notifier(selected, rolledup, fullscreen);
		}

		/// <summary>
		/// Removes only the taskbar button; the window object is left alone.
		/// </summary>
		public void Delete()
		{
			GameObject.Destroy(lowApp.gameObject);
		}

		/// <summary>
		/// Records the window's world position as the restore point used by Rollup. The fullscreen
		/// flag starts from the window's own setting.
		/// </summary>
		public WindowData(OSInterface os, PanelApp pnapp, ComputerWindow wnd, WindowNotifier dataSet)
		{
			this.os = os;
			this.position = wnd.transform.position;
			this.wnd = wnd;
			notifier = dataSet;
			selected = false; 
			rolledup = false;
			fullscreen = wnd.startFullscreen;
			this.lowApp = pnapp;
			this.animdescr = null;
		}
	}

	/// <summary>
	/// A countdown for installing or removing an app. It lasts 1 + size/6 seconds, so an app of
	/// size 12 takes 3 s. The condition is checked each frame and drops the entry when it returns
	/// false.
	/// </summary>
	public struct WaitData
	{
		private float delPrg;
		public DiskData.AppWrapper wrp;
		private float deletetime;
		public Func<bool> condition;

		public float progress => delPrg / deletetime;
		public bool ended => delPrg >= deletetime;
		/// <summary>
		/// The default condition always returns true, so such an entry only leaves the queue when
		/// it finishes or is cancelled.
		/// </summary>
		static Func<bool> cachedCondit => new Func<bool>(() => true);

		public WaitData(DiskData.AppWrapper app)
		{
			deletetime = 1 + (app.size / 6f);
			wrp = app;
			delPrg = 0;
			condition = cachedCondit;
		}

		public WaitData(DiskData.AppWrapper app, Func<bool> condition)
		{
			deletetime = 1 + (app.size / 6f);
			wrp = app;
			delPrg = 0;
			this.condition = condition;
		}

		/// <summary>
		/// Adds the elapsed time and reports completion once the total reaches the duration.
		/// Progress is not clamped, so it can go past 1.
		/// </summary>
		public bool MakeProgress(float time)
		{
			delPrg += time;
			return delPrg >= deletetime;
		}
	}

	// Accessors
	public DiskData.App[] ReadDiskApps()
	{
		// Counts all entries first to size the array, then copies the first Count items of each
		// disk's backing array in disk order. For disks with 2 and 3 apps this gives length 5,
		// with the second disk starting at index 2.
		int len = 0;
		Utils.Modify(disks, (x) => len += x.apps.Count);
		var apps = new DiskData.App[len];
		for (int i = 0, iter = 0; iter < disks.Length; iter++) {
			System.Array.Copy(disks[iter].apps.arr, 0, apps, i, disks[iter].apps.Count);
			i += disks[iter].apps.Count;
		}

		return apps;
	}

	/// <summary>
	/// Compares wrapper references across every disk.
	/// </summary>
	public bool HasOnDisk(DiskData.AppWrapper wrp)
	{
		var apps = ReadDiskApps();
		for (int i = 0; i < apps.Length; i++) {
			if (apps[i].app == wrp) return true;
		}
		return false;
	}

	/// <summary>
	/// Free space on a disk is memSize.y minus memSize.x. ret stays true only if the app is larger
	/// than the free space on every disk. With free space of 5 and 20 and a size of 10, ret ends
	/// false and the method returns true.
	/// </summary>
	public bool HasSpace(float appSize)
	{
		bool ret = true;
		for (int i = 0; i < disks.Length; i++) {
			ret &= appSize > disks[i].memSize.y - disks[i].memSize.x;
		}
		return !ret;
	}

	public RefList<DiskData.App>[] GetDiskApps()
	{
		var apps = new RefList<DiskData.App>[disks.Length];
		for (int i = 0; i < apps.Length; i++) {
			apps[i] = disks[i].apps;
		}
		return apps;
	}

	/// <summary>
	/// Tries the disks in order and stops at the first one that accepts the app.
	/// </summary>
	public bool AddApp(DiskData.AppWrapper app)
	{
		for (int i = 0; i < disks.Length; i++) {
			if (disks[i].AddApp(app)) return true;
		}
		return false;
	}

	/// <summary>
	/// Calls delete on every disk, so the app is removed from whichever disk holds it.
	/// </summary>
	public void DeleteApp(DiskData.AppWrapper app)
	{
		for (int i = 0; i < disks.Length; i++) {
			disks[i].DeleteApp(app);
		}
	}
	
	/// <summary>
	/// Only the add that makes the queue length 1 starts an updater; later adds join the running
	/// loop. It returns true once the queue is empty, the same signal the menu fade gives when
	/// done, so the next Delete starts a new loop.
	/// </summary>
	public void Delete(WaitData dat)
	{
		deletables.Add(dat);
		if (deletables.Count == 1) {
			Sing<GlobalLoader>.get.Updater(() =>
			{
				for (int i = 0; i < deletables.Count; i++) {
					// Entries whose condition fails are dropped without effect. The i-- after each
					// RemoveAt keeps the loop from skipping the entry that shifts into that slot.
					if (!deletables.arr[i].condition()) {
						deletables.RemoveAt(i);
						i--;
						continue;
					}

					// On completion the app is removed from the disks, its window is closed and
					// the desktop icons are rebuilt.
					if (deletables.arr[i].MakeProgress(Time.deltaTime)) {
						DeleteApp(deletables.arr[i].wrp);
						OnExit(deletables.arr[i].wrp.window);
						deletables.RemoveAt(i);
						UpdateDesktop();
						i--;
					}
				}
				return deletables.Count <= 0;
			});
		}
	}

	public void Download(WaitData dat)
	{
		downloads.Add(dat);
		if (downloads.Count == 1) {
			Sing<GlobalLoader>.get.Updater(() =>
			{
				for (int i = 0; i < downloads.Count; i++) {
					if (!downloads.arr[i].condition()) {
						downloads.RemoveAt(i);
						i--;
						continue;
					}

					// The result of AddApp is ignored, so a finished download is removed from the
					// queue even when no disk took it.
					if (downloads.arr[i].MakeProgress(Time.deltaTime)) {
						AddApp(downloads.arr[i].wrp);
						downloads.RemoveAt(i);
						UpdateDesktop();
						i--;
					}
                }
				return downloads.Count <= 0;
			});
		}
	}

	public void CancelDownload(DiskData.AppWrapper app)
	{
		// Removes only the first matching entry and does nothing if none is queued. The running
		// loop ends by itself once the queue empties.
		var ind = downloads.FindIndex((x) => x.wrp == app);
		if (ind == -1) return;
		downloads.RemoveAt(ind);
	}

	public void CancelDelete(DiskData.AppWrapper app)
	{
		var ind = deletables.FindIndex((x) => x.wrp == app);
		if (ind == -1) return;
		deletables.RemoveAt(ind);
	}

	// Actions
	public void UpdateDesktop()
	{
		// Does nothing before StartComputer has supplied disks.
		if (disks == null) return;
		LoadApps();
	}

	public PCBlock currentPc { get; private set; }

	public void StartComputer(DiskData[] data, PCBlock pc, MonitorClub enter)
	{
		// The UI is activated and the player and cursor are marked busy before disks are assigned.
		// The wallpaper comes from disks[0], so at least one disk is required.
		if (!mainPivot.gameObject.activeSelf) mainPivot.gameObject.SetActive(true);
		Sing<Player>.get.busier.Busy(ItemBusy.Computer);
		CursorData.Busy("computer");
		disks = data;
		currentPc = pc;
		monitorEnter = enter;

		//Anti-Dublication
		var hsh = new HashSet<DiskData.AppWrapper>();
		for (int i = 0; i < disks.Length; i++) {
			for (int k = 0; k < disks[i].apps.Count; k++) {
				if (hsh.Contains(disks[i].apps.arr[k].app)) {
					disks[i].apps.RemoveAt(k);
					k--;
				} else hsh.Add(disks[i].apps.arr[k].app);
            }
		}

        LoadApps();
		SetWallpaper(disks[0].wallpaper);
	}

	public void Leave()
	{
		// While any install or removal is running, only a message is shown and the player stays at
		// the PC.
		if (deletables.Count > 0 || downloads.Count > 0) {
			NotifyBox(Language.ReadSentence(216));
		}
		else {
			if (monitorEnter == null) return;
			// OnExit only starts the close animations. Windows leave wnds when those finish, and
			// windows that are already animating are skipped.
			for (int i = 0; i < wnds.Count; i++) {
				OnExit(wnds.arr[i].wnd);
			}
			CursorData.Free("computer");
			Sing<Player>.get.busier.Free(ItemBusy.Computer);
			mainPivot.gameObject.SetActive(false);
			monitorEnter.LeavePC();
			monitorEnter = null;
		}
	}

	// Main API
	private void LoadApps()
	{
		// Destroys every desktop icon and creates one per app in disk order, so the icons always
		// match the current disk contents.
		Utils.Edit(appPivot, (x, i) => Destroy(x.gameObject));
		var diskApps = GetDiskApps();
		for (int k = 0; k < diskApps.Length; k++)
		{
			for (int i = 0; i < diskApps[k].Count; i++) {
				// A loop-local copy gives each click listener its own wrapper.
				DiskData.AppWrapper wrapper = diskApps[k].arr[i].app;
				var obj = Instantiate(appPref, appPivot);
				obj.transform.GetComponent<Image>().sprite = wrapper.sprite;
				obj.transform.GetChild(0).GetComponent<Text>().text = Language.ReadSentence(wrapper.name);
				var lab = obj.GetComponent<label>();
				lab.OnClick.AddListener(() => OpenWindow(wrapper));
				obj.gameObject.SetActive(true);
			}
		}
	}

	public bool RolledUp(DiskData.AppWrapper wnd)
	{
		// An unregistered window counts as rolled up. OpenWindow checks Registered first, so this
		// case does not reach it there.
		var findIndex = wnds.FindIndex(x => x.wnd == wnd.window);
		if (findIndex == -1) return true;
		return wnds.arr[findIndex].rolledup;
	}

	public bool Registered(DiskData.AppWrapper wnd)
	{
		var findIndex = wnds.FindIndex(x => x.wnd == wnd.window);
		return findIndex != -1;
	}

	/// <summary>
	/// Used for windows that are not an app's own window, such as the message boxes. These open at
	/// full scale with no grow animation and take the bound wrapper's icon on the taskbar.
	/// </summary>
	public void OpenSharedWindow(ComputerWindow wnd, DiskData.AppWrapper bind)
	{
        wnd.gameObject.SetActive(true);
        wnd.transform.localScale = Vector3.one;
        wnd.transform.localPosition = Vector3.zero;
		RegisterWindow(wnd, bind, wnd.SetDataExternal);
		wnd.OnOpen();
		OnSelect(wnd);
    }

	public void OpenWindow(DiskData.AppWrapper app)
	{
		if (app.window == null) return;
		// An open window is restored if minimized and then focused. A new one is shown at 86%
		// scale and grows over 0.15 s to 0.86 + 0.14 times the curve value, which is 0.93 when the
		// curve gives 0.5.
		if (Registered(app)) {
			if (RolledUp(app)) {
				Rollup(app.window, false);
            }
			OnSelect(app.window);
		}
		else
		{
            app.window.gameObject.SetActive(true);
            app.window.transform.localScale = Vector3.one * 0.86f;
            app.window.transform.localPosition = Vector3.zero;
            // The window must be registered before this FindIndex, because Animate works on the
            // stored entry.
            RegisterWindow(app, app.window.SetDataExternal);
            var index = wnds.FindIndex(x => x.wnd == app.window);
            wnds.arr[index].Animate(true, animer, (x, y, d) =>
            {
                y = opencurve.Evaluate(y);
                x[0].transform.localScale = Vector3.one * 0.86f + Vector3.one * 0.14f * y;
            }, 0.15f, null, false);
            app.window.OnOpen(app.sprite, Language.ReadSentence(app.name));
            OnSelect(app.window);
        }
	}

    Save.Saver m_saver;
    public Save.Saver saver => m_saver;
    [JsonProperty]
    int[] buyedAppsSaved = null;
    //Save, load data
    void OnSave()
    {
        // Stores the index of each bought app in cachedApps. When the list is empty, the saved
        // array is not rebuilt.
        if (buyedApps.Count > 0)
        {
            buyedAppsSaved = new int[buyedApps.Count];
            Utils.Modify(buyedApps, (x, ind) =>
            {
                buyedAppsSaved[ind] = Utils.IndexOf(cachedApps, (y) => y == x);
            });
        }
    }

    void OnLoaded()
    {
        // Appends to buyedApps without clearing it first.
        if (buyedAppsSaved != null)
        {
            for (int i = 0; i < buyedAppsSaved.Length; i++)
            {
                buyedApps.Add(cachedApps[buyedAppsSaved[i]]);
            }
        }
    }

    void Awake()
	{
		// Hooks the save callbacks, creates the shared animator, and links each cached app's
		// window back to its wrapper.
		m_saver = new Save.Saver(this);
		m_saver.OnSave += OnSave;
		m_saver.OnLoaded += OnLoaded;
		animer = new UIAnimer(this);
		Utils.Modify(cachedApps, (x) => {
			if (x.window != null) {
				x.window.bindApp = x;
			}
		});
	}

	/// <summary>
	/// One context-menu entry. A null action is allowed; the click handler checks for it before
	/// running it.
	/// </summary>
	public struct ContextLabel
	{
		public string name;
		public Action act;

		public ContextLabel(string name, Action action)
		{
			this.name = name;
			this.act = action;
		}
	}

	public interface IContext
	{
		ContextLabel[] RequestData();
	}

	/// <summary>
	/// A taskbar button drawn as a custom mesh of three quads: background, an underline bar and the
	/// icon. The inherited color is set to clear in Init, so the background is invisible unless the
	/// button is selected.
	/// </summary>
	public class PanelApp : MaskableGraphic, IContext
	{
		private labelBase lab;
		private SingleCoroutine corut;
		private bool select_d;
		private ContextLabel[] contextlabels;
		private Sprite background;
		private Sprite ico;
		private Color lowbarCol = new Color(0f, 0.8f, 1f);
		private Color selCol = new Color(0.4f, 0.4f, 0.4f, 0.6f);
		private float intens = 0f;

		public bool selected
		{
			get => select_d;
			set
			{
				select_d = value;
				SetVerticesDirty();
			}
		}

		/// <summary>
		/// Must run before the button is drawn, since mainTexture and the mesh read the sprites it
		/// stores. Pointer enter and up ramp the underline in and out.
		/// </summary>
		public void Init(Sprite backgr, Sprite ico, Action onclick, ContextLabel[] contextLabels)
		{
			contextlabels = contextLabels;
			color = Color.clear;
			background = backgr;
			this.ico = ico;
			corut = new SingleCoroutine(this);
			lab = gameObject.AddComponent<labelBase>();
			lab.OnClick.AddListener(() => onclick());
			lab.enter.AddListener(() => corut.StartCoroutine(lwbar(0.13f, false)));
			lab.up.AddListener(() => corut.StartCoroutine(lwbar(0.13f, true)));
			lab.highlight = true;
			lab.hlightColor = new Color(0.2f, 0.2f, 0.2f, 0.3f);
			SetVerticesDirty();
			SetMaterialDirty();
		}

		/// <summary>
		/// Moves intens linearly from 0 to 1 over the given time, or from 1 to 0 when inversed. It
		/// then sets the exact end value so frame timing leaves no remainder.
		/// </summary>
		private IEnumerator lwbar(float time, bool inversed)
		{
			float timer = 0;
			while (timer < time) {
				timer += Time.deltaTime;
				var delta = timer / time;
				intens = inversed ? 1 - delta : delta;
				yield return null;
			}
			intens = inversed ? 0 : 1;
			corut.EndCoroutine();
		}

		public override Texture mainTexture => background.texture;

		/// <summary>
		/// Fills four vertices with one color. The sprite UVs at indices 2, 0, 1 and 3 go to the
		/// corners in the order given as p0 to p3.
		/// </summary>
		private static void SetQuad(UIVertex[] verts, int start, Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3,
			Vector2[] uv, Color col)
		{
			verts[start].position = p0;
			verts[start + 1].position = p1;
			verts[start + 2].position = p2;
			verts[start + 3].position = p3;
			verts[start].uv0 = uv[2];
			verts[start + 1].uv0 = uv[0];
			verts[start + 2].uv0 = uv[1];
			verts[start + 3].uv0 = uv[3];
			for (int i = start; i < start + 4; i++) {
				verts[i].color = col;
			}
		}

		/// <summary>
		/// Builds 12 vertices around the local origin, which form three quads of two triangles
		/// each.
		/// </summary>
		protected override void OnPopulateMesh(VertexHelper vh)
		{
			vh.Clear();
			var verts = new UIVertex[12];
			var size = rectTransform.sizeDelta;
			var halfW = Vector3.right * size.x * 0.5f;
			var halfH = Vector3.up * size.y * 0.5f;

			// Background
			SetQuad(verts, 0, -halfW - halfH, -halfW + halfH, halfW + halfH, halfW - halfH,
				background.uv, selected ? selCol : color);

			// Low bar
			var shrink = Vector3.right * 2f * (selected ? 0f : 1f - intens);
			var barH = Vector3.up * 1.5f;
			SetQuad(verts, 4, -halfW - halfH + shrink, -halfW - halfH + barH + shrink,
				halfW - halfH + barH - shrink, halfW - halfH - shrink, background.uv, lowbarCol);

			// Icon
			var icoW = Vector3.right * size.x * 0.26f;
			var icoH = Vector3.up * size.x * 0.26f;
			SetQuad(verts, 8, -icoW - icoH, -icoW + icoH, icoW + icoH, icoW - icoH, ico.uv, Color.white);

			Utils.Modify(verts, (x) => vh.AddVert(x));
			for (int i = 0; i < verts.Length; i += 4) {
				vh.AddTriangle(i, i + 1, i + 2);
				vh.AddTriangle(i, i + 2, i + 3);
			}
		}

		public ContextLabel[] RequestData()
		{
			return contextlabels;
		}
	}

	public RectTransform contextmenu;
	private PointerEventData eventData;
	public Transform appPivot;
	public GameObject appPref;
	public Transform wndPivot;
    public Transform mainPivot;
	public ComputerWindow nfbox;
	public ComputerWindow selbox;
	public Image wallpaperImage;
	public AnimationCurve exitcurve;
	public AnimationCurve opencurve;
	public AnimationCurve rollupcurve;
	private AudioSource audsrc;
	private ComputerWindow prevSelect;
	private ComputerWindow currSelect;
	public Sprite[] testsprite;
	private MonitorClub monitorEnter;
	public RectTransform fullscreen;
	GraphicRaycaster caster;

	private void DestroyContext()
	{
		// Only hides the menu. Its entries are destroyed when it is next filled.
		contextmenu.gameObject.SetActive(false);
	}

	private List<RaycastResult> castres = new List<RaycastResult>();

	private void HandleContext(List<RaycastResult> res, PointerEventData evData)
	{
		// Only the topmost hit, res[0], is considered. A left click outside the menu hides it.
		if (res.Count <= 0) return;
		var gl = Sing<GlobalLoader>.get;
		if (evData.button == PointerEventData.InputButton.Left)
		{
			if (res[0].gameObject.transform.IsChildOf(contextmenu.transform)) return;
			DestroyContext();
		}
		else if (evData.button == PointerEventData.InputButton.Right)
		{
			var ctx = res[0].gameObject.GetComponent<IContext>();
			if (ctx != null)
			{
				var data = ctx.RequestData();
				contextmenu.gameObject.SetActive(true);
				Utils.Edit(contextmenu.GetChild(0), (x, i) => Destroy(x.gameObject));
				// The height is 6 plus 15 per entry, so three entries give 51.
				contextmenu.sizeDelta = new Vector2(contextmenu.sizeDelta.x, 6 + data.Length * 15);
				var templ = contextmenu.GetChild(1);
				var cg = contextmenu.GetComponent<CanvasGroup>();
				float timer = 0;
				// Fades the menu in over 0.1 s and returns true once the alpha is pinned at 1.
				gl.Updater(() => {
					timer += Time.deltaTime;
					cg.alpha = timer / 0.1f;
					if (timer > 0.1f) {
						cg.alpha = 1;
						return true;
					}
					return false;
				});
				for (int i = 0; i < data.Length; i++)
				{
					// A copy of the index for each entry, so each click handler reads its own
					// label.
					var lid = i;
					var line = GameObject.Instantiate(templ.gameObject, contextmenu.GetChild(0));
					line.SetActive(true);
					var lab = line.GetComponent<label>();
					line.transform.GetChild(0).GetComponent<Text>().text = data[lid].name;
					lab.OnClick.AddListener(() =>
					{
						if (data[lid].act != null) data[lid].act();
						DestroyContext();
					});
				}

				var wh = Vector3.right * contextmenu.sizeDelta.x / 2;
				var hh = Vector3.up * contextmenu.sizeDelta.y / 2;
				// Places the menu at the pointer, moves it back by half its size, then shifts it
				// by amounts computed from its first and third corners against those of mainrect.
				contextmenu.position = evData.position;
				contextmenu.localPosition -= wh + hh;
				
				var corners = GetCorners;
				var lp = Utils.GetCorners(contextmenu);
				var os = Vector3.right * (Utils.ZeroClamp(corners[0].x - lp[0].x) + Utils.PositiveClamp(corners[2].x - lp[2].x))
					+ Vector3.up * (Utils.ZeroClamp(corners[0].y - lp[0].y) + Utils.PositiveClamp(corners[2].y - lp[2].y));
				contextmenu.position += os;
			}
		}
	}

	// Supporting algos

	private void Update()
	{
		// Context menu output
		if (Input.GetKeyUp(KeyCode.Mouse1))
		{
			castres.Clear();
			eventData.position = Input.mousePosition;
			eventData.button = PointerEventData.InputButton.Right;
			caster.Raycast(eventData, castres);
			HandleContext(castres, eventData);
        }
		if (Input.GetKeyDown(KeyCode.Mouse0))
		{
			castres.Clear();
			eventData.position = Input.mousePosition;
			eventData.button = PointerEventData.InputButton.Left;
			caster.Raycast(eventData, castres);
			HandleContext(castres, eventData);
		}
    }

	void Start()
	{
		// Sets up the menu border, event data, raycaster and audio. It also initializes every
		// non-destroyable window under this object, including inactive ones; cloned windows are
		// initialized in CreateWindow instead.
		var borders = new GameObject("border");
		var wb = borders.AddComponent<WindowBorders>();
		wb.Init(Color.grey, contextmenu);
        eventData = new PointerEventData(EventSystem.current);
        caster = GetComponentInChildren<GraphicRaycaster>();
		audsrc = GetComponent<AudioSource>();
		var windows = GetComponentsInChildren<ComputerWindow>(true);
		Utils.Modify(windows, (x) => {
			if (!x.destroyable) x.Initialize();
		});
		enabled = false;
	}

	public void SetWallpaper(DiskData.WallPaper wp)
	{
		// The wallpaper choice is stored on the first disk.
		disks[0].SetWallpaper(wp);
		wallpaperImage.sprite = wp.image;
	}

	private ComputerWindow CreateWindow(ComputerWindow wnd)
	{
		// Clones a window template under wndPivot and initializes it. The clone is destroyable, so
		// OnExit removes it when it closes.
		var wndn = GameObject.Instantiate(wnd.gameObject, wndPivot).GetComponent<ComputerWindow>();
		wndn.Initialize();
		return wndn;
	}

	public DiskData FindDiskByApp(DiskData.AppWrapper wrp)
	{
		// Returns the first disk whose apps contain this wrapper, or null when none do or no disks
		// are loaded.
		if (disks == null) return null;
		for (int i = 0; i < disks.Length; i++) {
			if (disks[i].apps.FindIndex((x) => x.app == wrp) != -1) {
                return disks[i];
			}
		}
		return null;
	}


	public Dictionary<DiskData.AppWrapper, VideoClip> appClip = new Dictionary<DiskData.AppWrapper, VideoClip>();

	public void SelectBox(string text, Action<bool> onselect)
	{
		// Every call makes a new box bound to cachedApps[1], which takes care of its taskbar icon
		// and close handling.
		var wndBh = CreateWindow(selbox);
		var sel = wndBh.GetComponent<SelectBox>();
		OpenSharedWindow(sel.wnd, cachedApps[1]);
		sel.Open(text, onselect);
	}

	public void NotifyBox(string text)
	{
		var wndBh = CreateWindow(nfbox);
		var nBox = wndBh.GetComponent<NotifyBox>();
		OpenSharedWindow(nBox.wnd, cachedApps[1]);
		nBox.Open(text);
    }

	public bool IsSelected(ComputerWindow wnd)
	{
		// Returns false for windows that are not registered.
		var findwnd = wnds.FindIndex(x => x.wnd == wnd);
		if (findwnd == -1) return false;
		return wnds.arr[findwnd].selected;
	}
	
	public void Animate(ComputerWindow wnd, UIAnimer.AnimFunc func, float time)
	{
		var ind = wnds.FindIndex(x => x.wnd == wnd);
		// Ignored when the window is unregistered or already animating.
		if (ind == -1 || wnds.arr[ind].IsPlaying) return;
		wnds.arr[ind].Animate(true, animer, func, time, null, false);
	}

	public void OnExit(ComputerWindow wnd)
	{
		var ind = wnds.FindIndex(x => x.wnd == wnd);
		// A close request made while another animation is playing, such as the opening grow, is
		// dropped.
		if (ind == -1 || wnds.arr[ind].IsPlaying) return;
		
		// Shrinks the window from scale 1 to 0.6 over 0.15 s. When done, it hides the window,
		// unregisters it (which removes the taskbar button), calls Exit, and destroys cloned
		// windows.
		wnds.arr[ind].Animate(true,animer, (x, y, d) =>
		{
			y = exitcurve.Evaluate(y);
			wnd.transform.localScale = Vector3.one * 0.6f + Vector3.one * 0.4f * (1-y);
		}, 0.15f, (x) =>
		{
			wnd.gameObject.SetActive(false);
			UnregisterWindow(wnd);
			wnd.Exit();
			if (wnd.destroyable) GameObject.Destroy(wnd.gameObject);
        }, false);
	}

	public void PlaySound(AudioClip clip, float volume)
	{
		audsrc.PlayOneShot(clip, volume);
	}
	
	public void PlaySound(AudioClip clip)
	{
		// Uses a default volume of 0.25.
		audsrc.PlayOneShot(clip, 0.25f);
	}

	// Actions

	private void OnSelect(ComputerWindow wnd)
	{
		// Deselects and notifies every other window, records the previous selection for
		// UnregisterWindow to fall back on, and moves the window to last sibling so it draws on
		// top.
		var ind = wnds.FindIndex(x => x.wnd == wnd);
		if (ind == -1) return;
		for (int i = 0; i < wnds.Count; i++) {
			if (i == ind) continue;
			wnds.arr[i].selected = false;
			wnds.arr[i].Notify();
		}
		prevSelect = currSelect;
		currSelect = wnds.arr[ind].wnd;
		wnds.arr[ind].selected = true;
		wnds.arr[ind].Notify();
		wnds.arr[ind].wnd.transform.SetAsLastSibling();
	}

	private void FullScreen(ComputerWindow wnd, bool state)
	{
		// Only updates the flag and calls the notifier; the window's own handler applies the
		// layout. Ignored while an animation is playing.
		var ind = wnds.FindIndex(x => x.wnd == wnd);
		if (ind != -1 && wnds.arr[ind].fullscreen != state)
		{
			if (wnds.arr[ind].IsPlaying) return;
			wnds.arr[ind].fullscreen = state;
			wnds.arr[ind].Notify();
		}
	}

	public Vector3[] GetCorners
	{
		get
		{
			// Computed once and reused until UpdateScreen clears the cache.
			if (cachedcorners == null) {
				cachedcorners = Utils.GetCorners(mainrect);
			}
			return cachedcorners;
		}
	}

	public RectTransform mainrect;

	// Rollup

	private void Rollup(ComputerWindow wnd, bool state)
	{
		// The restore position is saved only when the window is not already rolled up. Minimizing
		// moves the window toward its taskbar button while scaling from 1 to 0.4, then hides it.
		// Restoring activates it and runs the reverse; a curve value of 0.5 gives scale 0.7.
		var ind = wnds.FindIndex(x => x.wnd == wnd);
		if (ind != -1 && wnds.arr[ind].rolledup != state)
		{
			if (wnds.arr[ind].IsPlaying) return;
			if (!wnds.arr[ind].rolledup) wnds.arr[ind].position = wnd.transform.position;
			wnds.arr[ind].rolledup = state;
			var app = wnds.arr[ind].lowApp;
			if (state)
			{
				var stpos = wnd.transform.position;
				wnds.arr[ind].selected = false;
				
				wnds.arr[ind].Animate(true, animer, (x, y, d) =>
				{
					y = rollupcurve.Evaluate(y);
					wnd.transform.position = Vector3.Lerp(stpos, app.transform.position, y);
					wnd.transform.localScale = Vector3.one * 0.4f + Vector3.one * (1-y) * 0.6f;
				}, 0.15f, (x) => wnd.gameObject.SetActive(false), false);
			}
			else
			{
				var stpos = wnds.arr[ind].position;
				wnds.arr[ind].Animate(true, animer, (x, y, d) =>
				{
					y = rollupcurve.Evaluate(y);
					wnd.transform.position = Vector3.Lerp(app.transform.position, stpos, y);
					wnd.transform.localScale = Vector3.one * 0.4f + Vector3.one * y * 0.6f;
				}, 0.15f, null, false);
				wnd.gameObject.SetActive(true);
			}
			wnds.arr[ind].Notify();
		}
	}

	public void UpdateScreen(float x, float y, float ratio)
	{
		fitter.aspectRatio = ratio;
		// Corner positions depend on the screen size, so the cache is dropped here.
		cachedcorners = null;
	}

	public UnityEngine.UI.AspectRatioFitter fitter;
	public Transform panelAppPivot;
	private Vector3[] cachedcorners;

	// Binds

	public void UnregisterWindow(ComputerWindow wnd)
	{
		// Removes the same four handlers RegisterWindow added and destroys the taskbar button. If
		// the closed window was focused, focus goes back to the previous one; OnSelect does
		// nothing if that window is gone too.
		var ind = wnds.FindIndex(x => x.wnd == wnd);
        if (ind == -1) return;
        wnds.arr[ind].wnd.OnSelect -= OnSelect;
		wnds.arr[ind].wnd.OnExit -= OnExit;
		wnds.arr[ind].wnd.OnRollup -= Rollup;
        wnds.arr[ind].wnd.OnFullscreen -= FullScreen;
        wnds.arr[ind].Delete();
		animer.UnRegister(wnd.gameObject);
		wnds.RemoveAt(ind);
		if (prevSelect != null && currSelect == wnd) OnSelect(prevSelect);
	}

	public void RegisterWindow(ComputerWindow wnd, DiskData.AppWrapper appwrp, 
		WindowNotifier dataSet)
	{
		var pnl = new GameObject("app");
		pnl.transform.parent = panelAppPivot;
		var pn = pnl.AddComponent<PanelApp>();
		// A click on the taskbar button toggles minimize when the window is selected or rolled up,
		// and otherwise just focuses it. The context entry closes the window.
		pn.Init(testsprite[0], appwrp.sprite, () =>
		{
			var ind = wnds.FindIndex(x => x.wnd == wnd);
			if (ind == -1) return;
			if (wnds.arr[ind].selected || wnds.arr[ind].rolledup)
			{
				OnSelect(wnd);
				Rollup(wnd, !wnds.arr[ind].rolledup);
			} else OnSelect(wnd);
		}, new ContextLabel[] { new ContextLabel(Language.ReadSentence(170), () => OnExit(wnd)) });
		animer.Register(new GameObject[] { wnd.gameObject });
		pn.transform.localScale = new Vector3(1, 1, 0);
		var wdata = new WindowData(this, pn, wnd, dataSet);
		// Any older entry for the same window is removed first, so each window appears at most
		// once in wnds.
		this.wnds.RemoveBy(x => x.wnd == wnd);
		this.wnds.Add(wdata);
		wnd.OnSelect += OnSelect;
		wnd.OnExit += OnExit;
		wnd.OnRollup += Rollup;
		wnd.OnFullscreen += FullScreen;
	}
	

	public void RegisterWindow(DiskData.AppWrapper appwrp, 
		WindowNotifier dataSet)
	{
		// Registers an app's own window, using its wrapper for the taskbar icon.
		RegisterWindow(appwrp.window, appwrp, dataSet);
	}
}
