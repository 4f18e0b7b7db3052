/*
 * A benchmark window that steps an app's video clip frame by frame to imitate a game running at
 * the FPS computed for the current PC. On open, it sizes itself, gets FPS data from the PC's
 * ComputerPower using the app's CPU, GPU and RAM requirements, and starts a GlobalLoader updater.
 * The updater seeks the VideoPlayer one simulated frame at a time, adds periodic freezes and shows
 * the measured rate. It ends when playing is cleared or the window leaves the hierarchy, and
 * restoring from rollup restarts it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

public class GameApp : WindowData, IScreenSizeChanged
{
    SteamShop steam;
    OSInterface os;
    VideoPlayer player;
    RenderTexture rendTex;
    Text fps;
    Graphic grph;
    Vector2 startSize;

    GlobalLoader loader;

    ComputerPower.FPSData fpsdat;

    bool playing = false;
    float alltime = 0; 

    bool fullscreen = false;
    
    public override void Initialize()
    {
        base.Initialize();
    
        startSize = GetComponent<RectTransform>().sizeDelta;

        player = GetComponent<VideoPlayer>();
        os = Sing<OSInterface>.get;
        steam = Sing<SteamShop>.get;
        loader = Sing<GlobalLoader>.get;
        os.appClip.Add(wnd.bindApp, wnd.bindApp.videoclip[0]);
        // The video renders into a 256x256 temporary texture that the screen RawImage displays.
        rendTex = RenderTexture.GetTemporary(new RenderTextureDescriptor(256, 256, UnityEngine.Experimental.Rendering.GraphicsFormat.R8G8B8A8_UNorm, 0));
        player.clip = wnd.bindApp.videoclip[0];
        player.targetTexture = rendTex;

        transform.GetChild(0).Find("screen").GetComponent<UnityEngine.UI.RawImage>().texture = rendTex;

        fps = transform.GetChild(0).Find("fps").GetComponent<UnityEngine.UI.Text>();

        grph = GetComponent<Graphic>();
    }

    void StartPlay()
    {
        // Prevents a second updater from starting while one runs, since both OnOpen and rollup
        // restore call this.
        if (playing) return;
        playing = true;
        // Frame interval; for example, fpsdat.fps of 25 gives one frame every 0.04 s.
        float time = 1f / fpsdat.fps;
        float timer = 0;
        alltime = 0;

        float freezeTime = 0.5f;
        float freezeTimer = 0;
        
        float subFreezeTime = fpsdat.freezeTime;
        float subFreezeTimer = 0;
        
        float fpsUpdate = 0;
        float frameCount = 0;
        loader.Updater(() => 
        {
                if (!playing || !gameObject.activeInHierarchy)
                {
                    playing = false;
                    return true;
                }

                // After more than 0.3 s the shown rate is frames divided by elapsed time; for
                // example, 9 frames in 0.36 s shows 25 FPS.
                if (fpsUpdate > 0.3f)
                {
                    fps.text = "Benchmark test: <size=24>" + Mathf.RoundToInt(frameCount / fpsUpdate) + " FPS</size>";
                    fpsUpdate = 0;
                    frameCount = 0;
                }
                
                fpsUpdate += Time.deltaTime;

                // After each 0.5 s of play, if the PC's freezeTime is above 0.01, frames stop
                // advancing for freezeTime seconds. The timer is then set just past the interval,
                // so a frame is drawn on the next update and the cycle restarts.
                if (freezeTimer >= freezeTime && subFreezeTime > 0.01f)
                {
                    if (subFreezeTimer >= subFreezeTime)
                    {
                        timer = time + 0.02f;
                        freezeTimer = 0;
                        subFreezeTimer = 0;
                    }
                    subFreezeTimer += Time.deltaTime;
                }
                else if (timer >= time)
                {
                    // frameCount grows by the number of intervals that elapsed, so a late frame
                    // counts as more than one. alltime wraps by the clip length so playback loops.
                    frameCount += timer / time;
                    alltime = (alltime + timer) % (float)wnd.bindApp.videoclip[0].length;
                    player.time = alltime;
                    // Play followed by Pause moves to the new time but leaves the player paused
                    // between simulated frames.
                    player.Play();
                    player.Pause();
                    timer = 0;
                }
                
                timer += Time.deltaTime;
                freezeTimer += Time.deltaTime;

                return false;
        });
    }

    void EndPlay()
    {
        playing = false;
    }

    public override void OnOpen()
    {
        base.OnOpen();
        UpdateBounds();
        fpsdat = os.currentPc.compPower.CalculateFps(
            wnd.bindApp.specifications.cpCf, 
            wnd.bindApp.specifications.gpCf, 
            wnd.bindApp.specifications.ramGb 
        );
        StartPlay();
    }

    public override void OnClose()
    {
        base.OnClose();
    }

    public override void OnRollup(bool state)
    {
        base.OnRollup(state);
        if (!state)
        {
            StartPlay();
        }
    }

    public override void OnFullScreen(bool state)
    {
        base.OnFullScreen(state);
        fullscreen = state;
        UpdateBounds();
    }

    void UpdateBounds()
    {
        if (fullscreen)
        {
            var rect = os.fullscreen.rect;
            grph.rectTransform.position = os.fullscreen.position;
            grph.rectTransform.sizeDelta = new Vector2(rect.width, rect.height);
        }
        else
        {
            grph.rectTransform.sizeDelta = startSize;
        }
    }

    public void UpdateScreen(float x, float y, float ratio)
    {
        UpdateBounds();
    }
}
