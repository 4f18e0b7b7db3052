using System;
using System.Linq;
using UnityEngine;
using Delegate = System.Delegate;
using Random = UnityEngine.Random;
using Action = System.Action;
using Task = System.Threading.Tasks.Task;
using Text = UnityEngine.UI.Text;
using Path = System.IO.Path;
using File = System.IO.File;
using Buffer = System.Buffer;
using IntPtr = System.IntPtr;
using StringBuilder = System.Text.StringBuilder;
using Convert = System.Convert;
using BitConverter = System.BitConverter;
using Debug = UnityEngine.Debug;
using UnityEngine.Video;

public class MonitorClub : ComputerItem, PcClub.IPCTracker {
	[SerializeField]
	Renderer display;
	VideoPlayer player;
	RenderTexture rendTex;
	Material mat;
	Mesh uvMesh;
	[SerializeField]
	Texture2D staticScreen;
	Player pl;
	PcClub currpc;
	public bool canEnter => mytable != null && 
		mytable.keyboard != null && 
		mytable.mouse != null && 
		mytable.pc != null && 
		mytable.pc.runned
	;
	public bool canDisplay => mytable != null && mytable.pc != null && mytable.pc.runned;
	public bool busy => mytable != null && mytable.used;
	public Vector2 uvStretch = Vector2.one;
	bool videoPlaying = false;
	/// <summary>
	/// "Runs when the object is done being placed down"
	/// </summary>
	protected override void OnStart() {
		base.OnStart();
		if(display == null) {
			display=transform.Find("display").GetComponent<Renderer>();
		}
		mat = display.material;
		//Scale UV so that it doesnt look stretched for weirdly large monitors
		if(uvStretch != Vector2.one) {
			var mfi = display.GetComponent<MeshFilter>();
			uvMesh = mfi.mesh;
			Vector2[] currUv = uvMesh.uv;
			for(int x = 0 ; x < currUv.Length ; x++) {
				// Scales UVs about the centre (0.5, 0.5): a stretch of (2,1) maps u 0.25 to 0.0.
				// This edits a mesh copy owned by this monitor only.
				currUv[x] = Vector2.Scale(currUv[x] - Vector2.one * 0.5f, uvStretch) + Vector2.one * 0.5f;
			}
			uvMesh.uv = currUv;
		}
		// Temporary texture; OnDestroy must return it through ReleaseTemporary.
		rendTex = RenderTexture.GetTemporary(256, 256, 0, UnityEngine.Experimental.Rendering.GraphicsFormat.B8G8R8A8_UNorm);
		if((player = display.GetComponent<VideoPlayer>()) == null) player = display.gameObject.AddComponent<VideoPlayer>();
		player.renderMode = VideoRenderMode.RenderTexture;
		player.targetTexture = rendTex;
		player.aspectRatio = VideoAspectRatio.Stretch;
		player.playOnAwake = false;
		player.isLooping = true;
		mat.SetTexture("_BaseMap",rendTex);
		mat.SetTexture("_EmissionMap",rendTex);
		pl = Sing<Player>.get;
		// The updater calls this repeatedly; returning true removes it.
		Sing<GlobalLoader>.get.SecondUpdater(ScreenVisibilityUpdate);
	}
	bool ScreenVisibilityUpdate(float time) {
		// Unity's overloaded == is true once the object is destroyed, which ends the callback.
		if(this == null)
			return true;
		if(videoPlaying) {
			// Video runs only within 3 units and in camera view, to save decoding work.
			if((display.transform.position - pl.cam.transform.position).magnitude > 3 || !Utils.IsVisible(transform.position, pl.cam)) {
				if(player.isPlaying) player.Stop();
			} else {
				if(!player.isPlaying) player.Play();
			}
		}
		return false;
	}
	/// <summary>
	/// "Starts a screen player using a given video clip"
	/// </summary>
	public void StartScreenPlay(VideoClip clip) {
		videoPlaying = true;
		display.gameObject.SetActive(true);
		player.clip = clip;
		player.Play();
	}
	/// <summary>
	/// "Sets a static screen to the default static texture"
	/// </summary>
	public void StaticScreen() => StaticScreen(staticScreen);
	/// <summary>
	/// "Sets a static screen to a given tex2d"
	/// </summary>
	public void StaticScreen(Texture2D tex) {
		if(!canDisplay) {
			DisableScreen();
			return;
		}
		display.gameObject.SetActive(true);
		videoPlaying = false;
		player.Stop();
		// Copies the still image into the shared render texture that the material shows.
		Graphics.Blit(tex, rendTex);
	}
	public void EnableScreen() => StaticScreen();
	public void DisableScreen() {
		videoPlaying = false;
		display.gameObject.SetActive(false);
		player.Stop();
	}
	/// <summary>
	/// "What happens when you add this item to a table"
	/// </summary>
	protected override void OnSetTable() {
		base.OnSetTable();
		currpc = mytable.pc;
		if(currpc == null) return;
		if(currpc.runned)
			EnableScreen();
		else
			DisableScreen();
	}
	/// <summary>
	/// "What happens when you remove this item from a table"
	/// </summary>
	protected override void OnClearTable() {
		base.OnClearTable();
		DisableScreen();
	}
	/// <summary>
	/// "Turns the screen off when the monitor is taken"
	/// </summary>
	protected override void OnTake() {
		base.OnTake();
		DisableScreen();
	}
	public override void OnTableChanged(ComputerTable table) {
		base.OnTableChanged(table);
		// Switches the screen only when a different PC is placed, so a still running PC keeps its
		// current video or image.
		if(table.pc != null && currpc != table.pc) {
			if(table.pc.runned)
				EnableScreen();
			else
				DisableScreen();
		}
		if(table.pc == null) DisableScreen();
		currpc = table.pc;
	}

	private void OnDestroy() {
		//Dont leak the rendertexture!!!
		if(rendTex != null) RenderTexture.ReleaseTemporary(rendTex);
		//And remove material since its unique to this object
		if(mat != null) Destroy(mat);
		if(uvMesh != null) Destroy(uvMesh);
	}
	/// <summary>
	/// "Sets the os interface active and starts the assigned PC at the start of a table"
	/// </summary>
	public void EnterPC() {
		if(!canEnter) return;
		PCBlock pcb = mytable.pc.block;
		// Player camera shows only the UI layer while inside the OS.
		Sing<Player>.get.SetCullMask(1 << LayerMask.NameToLayer("UI"));
		// Union also drops duplicate disk data entries; SSDs come before HDDs.
		var fulldiskdata = pcb.ssds.Select(x=>x.diskDat).Union(pcb.hdds.Select(x=>x.diskDat)).ToArray();
		Sing<OSInterface>.get.enabled = true;
		Sing<OSInterface>.get.StartComputer(fulldiskdata,pcb,this);
	}
	/// <summary>
	/// "Closes os interface"
	/// </summary>
	public void LeavePC() {
		Sing<Player>.get.ReturnCullMask();
		Sing<OSInterface>.get.enabled = false;
	}
	public void PCRunned(bool state) {
		if(state)
			EnableScreen();
		else
			DisableScreen();
	}
}
