/*
 * A wearable tool that strips placed tiles from CustomizedWall cells. Each frame it previews the
 * tile under the crosshair with the removal material. When the tool is not broken, a Mouse0 click
 * plays an animation whose callback raycasts again, removes the tile, plays that wall type's sound
 * and adds wear.
 */
using UnityEngine;

public class TileRemover : CommandReceiver
{
    /// <summary>
    /// Shared empty array returned by rTag, so the tool answers no tag commands.
    /// </summary>
    public static string[] s = new string[0];

    private Player pl;
    private GlobalLoader loader;
    private Item itm;
    private LegacyItemAnimer animer;

    public AnimationClip clip;

    public float waittime;
    private int previd = -1;
    private float usecoeff = 0.01f;
    private TechnicItem tech;
    private Transform prevhit;

    private void Start()
    {
        tech = GetComponent<TechnicItem>();
        loader = Sing<GlobalLoader>.get;
        pl = Sing<Player>.get;
        itm = GetComponent<Item>();
        animer = new LegacyItemAnimer(itm);
    }

    public override KeyCode[] kcodes => new KeyCode[] { KeyCode.Mouse0 };

    public override string[] rTag => s;

    public override void OnReceiveCommand(string tag, object source, object arg)
    {
    }

    void BrokeAlert()
    {
        // The break sound starts only when the player's audio source is idle, so repeated clicks
        // don't stack it; the error shows every time.
        if (!pl.source.isPlaying)
            pl.source.PlayOneShot(Sing<GlobalLoader>.get.brokeSound);
        Sing<ErrorHandler>.get.ShowError(8796, ErrorType.Neutral, false);
    }

    void UpdateHoloMesh(CustomizedWall wall, int triIndex, int wallid)
    {
        var mesh = GlobalLoader.wallPutMesh;
        wall.GetCell(triIndex).FillMesh(mesh, wallid);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        if (rootBusier.busier.busy)
            return;
        RaycastHit hit;
        int previd = -1;
        CustomizedWall.GridElement pel = default;
        if (pl.PushCast(out hit, CachedLayers.pushCastLayer2, 2.8f))
        {
            var wall = hit.transform.GetComponent<CustomizedWall>();
            // Only cells holding a tile (wallid 0 or more) are previewed, and the preview is
            // filled with that cell's own tile id.
            if (wall == null || (pel = wall.GetCell(hit.triangleIndex)).wallid < 0)
                return;
            if (prevhit != hit.transform || pel.id != this.previd)
            {
                UpdateHoloMesh(wall, hit.triangleIndex, pel.wallid);
            }
            previd = pel.id;
            Graphics.DrawMesh(GlobalLoader.wallPutMesh, Matrix4x4.TRS(wall.transform.TransformPoint(new Vector3(pel.bounds.center.x, 1f * 0.001f, pel.bounds.center.y)), wall.transform.rotation, wall.transform.localScale), loader.rmvwallmat, 1);
        }
        this.previd = previd;
        prevhit = hit.transform;
    }

    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {
        // Ignored while the root busier is busy or the previous swing is still animating.
        if (rootBusier.busier.busy || animer.isPlaying)
            return;
        if (!tech.CanUse())
            BrokeAlert();
        else
        animer.Animate(waittime, clip, ()=>
        {
            RaycastHit hit;
            // Raycasts again in the callback because the player may have turned during the
            // waittime animation.
            if(pl.PushCast(out hit, CachedLayers.pushCastLayer2, 2.8f))
            {
                var wall = hit.transform.GetComponent<CustomizedWall>();
                if (wall == null || wall.GetCell(hit.triangleIndex).wallid < 0)
                    return;
                if(wall.RemoveWall(hit.triangleIndex))
                {
                    pl.PlaySound(loader.wallRemoveSounds[wall.id], 0.45f);
                    // Wear of 0.01 is added only when RemoveWall reports success.
                    tech.UseOnce(usecoeff);
                }
            }
        }, ()=>false);
    }
}
