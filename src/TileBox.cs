/*
 * A carried stack of wall tiles that places them on CustomizedWall cells whose id matches this
 * box's id. Each frame OnUpdate raycasts from the player and draws a preview of the tile over the
 * targeted empty cell. A Mouse0 click places the tile, spends one use and then either destroys the
 * item or rebuilds its mesh. UpdateMesh clones the original mesh, sinks or shrinks it by the
 * fraction of uses spent, and maps it onto the wall's UV region. Only wallid and currentUse are
 * saved.
 */
using Club.Saves;
using Newtonsoft.Json;
using UnityEngine;

[JsonObject(MemberSerialization.OptIn)]
public class TileBox : CommandReceiver, ISaveable
{
    [JsonProperty]
    public int wallid;

    /// <summary>
    /// -1 marks a box not restored from a save; Start replaces it with the full count for its id.
    /// </summary>
    [JsonProperty]
    public int currentUse = -1;

    private static int[] maxUses = new int[] { 6, 4, 4 };

    private int previd = -1;

    public AudioClip sound;
    public int id;

    public ParticleSystem particle;

    private Mesh rootMesh;
    private Mesh currentMesh;
    private MeshFilter filter;
    private Player pl;
    private GlobalLoader loader;
    private Save.Saver m_save;
    private Transform prevhit;

    private void OnLoaded()
    {
    }

    private void Awake()
    {
        m_save = new Save.Saver(this);
        m_save.OnLoaded += OnLoaded;
    }
    private void Start()
    {
        pl = Sing<Player>.get;
        if (currentUse == -1)
            currentUse = maxUses[id];

        filter = GetComponent<MeshFilter>();
        // Captured before UpdateMesh swaps in a clone, so every rebuild starts from the untouched
        // mesh.
        rootMesh = filter.sharedMesh;
        rootMesh.MarkDynamic();
        loader = Sing<GlobalLoader>.get;
        UpdateMesh();
    }

    void UpdateMesh()
    {
        // Destroying the previous clone first keeps only one instantiated mesh alive per box.
        DeleteCurrent();
        currentMesh = Instantiate(rootMesh);
        Vector3[] verts = currentMesh.vertices;
        Vector2[] uvs = currentMesh.uv;
        var uv = loader.clubWalls[wallid];
        var uvs_ = uv.uv;
        // Width comes from UV corners 0 and 1 and height from corners 0 and 2; offset is the mean
        // of all four corners, the rectangle's centre.
        var size = new Vector2(uvs_[1].x - uvs_[0].x, uvs_[0].y - uvs_[2].y);
        Vector2 offset = (uvs_[0] + uvs_[1] + uvs_[2] + uvs_[3]) * 0.25f;
        switch (id)
        {
            case 0:
                var sizecoeff = new Vector2(size.x / GlobalLoader.floorUvSize.x, size.y / GlobalLoader.floorUvSize.y);
                int[] cfloors = GlobalLoader.cachedFloorCols;
                Utils.Modify(cfloors, (x) =>
                {
                    // Sinks the listed vertices by 0.21 times the used fraction. A full box is
                    // unchanged; with 3 of 6 uses left they drop by 0.105.
                    verts[x] -= Vector3.up * 0.03f * 7 * (1f - currentUse / (float)maxUses[id]);
                    // UVs are scaled about 0.5,0.5 by the ratio of this wall's UV size to the
                    // shared floor size, then shifted so that point lands on the wall's UV centre.
                    uvs[x] = (uvs[x] - new Vector2(0.5f, 0.5f)) * sizecoeff + new Vector2(0.5f, 0.5f);
                    uvs[x] += offset - new Vector2(0.5f, 0.5f);
                });
                break;
            case 1:

                var sizecoeff_ = new Vector2(size.x / GlobalLoader.ceilUvSize.x, size.y / GlobalLoader.ceilUvSize.y);

                int[] cceils = GlobalLoader.cachedCeilCols;
                Utils.Modify(cceils, (x) =>
                {
                    verts[x] -= Vector3.up * 0.03f * 7 * (1f - currentUse / (float)maxUses[id]);
                    uvs[x] = (uvs[x] - new Vector2(0.5f, 0.5f)) * sizecoeff_ + new Vector2(0.5f, 0.5f);
                    uvs[x] += offset - new Vector2(0.5f, 0.5f);
                });
                break;
            case 2:

                var sizecoeff__ = new Vector2(size.x / GlobalLoader.rollUvSize.x, size.y / GlobalLoader.rollUvSize.y);

                int[] crolls = GlobalLoader.cachedRollCols;
                Utils.Modify(crolls, (x) =>
                {
                    // Keeps each vertex's height and passes Utils.ProjectBy a horizontal factor
                    // from 0.33 (no uses) up to 1 (full); 2 of 4 uses gives 0.665.
                    verts[x] = Vector3.up * verts[x].y + Utils.ProjectBy(verts[x], new Vector3(1f, 0f, 1f) * (0.33f + currentUse/(float)maxUses[id] * 0.67f));
                    uvs[x] = (uvs[x] - new Vector2(0.5f, 0.5f)) * sizecoeff__ + new Vector2(0.5f, 0.5f);
                    uvs[x] += offset - new Vector2(0.5f, 0.5f);
                });
                break;
        }
        currentMesh.MarkDynamic();
        // Mesh vertices and uv return copies, so the edited arrays must be assigned back.
        currentMesh.vertices = verts;
        currentMesh.uv = uvs;
        filter.sharedMesh = currentMesh;
    }

    void DeleteCurrent()
    {
        if (currentMesh != null)
        {
            Destroy(currentMesh);
            currentMesh = null;
        }
    }
    void OnDestroy()
    {
        DeleteCurrent();
    }

    public override KeyCode[] kcodes => new KeyCode[] { KeyCode.Mouse0 };

    public override string[] rTag => new string[0];

    public Save.Saver saver => m_save;

    public override void OnReceiveCommand(string tag, object source, object arg)
    {
    }

    void UpdateHoloMesh(CustomizedWall wall, int triIndex, int wallid)
    {
        var mesh = GlobalLoader.wallPutMesh;
        wall.GetCell(triIndex).FillMesh(mesh, wallid);
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        RaycastHit hit;
        int previd = -1;
        CustomizedWall.GridElement pel = default;
        if (pl.PushCast(out hit, 2.8f))
        {
            var wall = hit.transform.GetComponent<CustomizedWall>();
            // Returns early, leaving prevhit and previd as they were, when the hit is not a wall,
            // the cell already holds a tile, or the wall's id differs from this box's id.
            if (wall == null || (pel = wall.GetCell(hit.triangleIndex)).wallid >= 0 || wall.id != id)
                return;
            // The shared preview mesh is refilled only when the target object or cell changes. A
            // miss sets previd to -1, so the next hit always refills it.
            if (prevhit != hit.transform || pel.id != this.previd)
            {
                UpdateHoloMesh(wall, hit.triangleIndex, this.wallid);
            }
            previd = pel.id;
            // Drawn at the cell centre, raised 0.001 along the wall's local up.
            Graphics.DrawMesh(GlobalLoader.wallPutMesh, Matrix4x4.TRS(wall.transform.TransformPoint(new Vector3(pel.bounds.center.x, 1f * 0.001f, pel.bounds.center.y)), wall.transform.rotation, wall.transform.localScale), loader.wallmat, 1);
        }
        this.previd = previd;
        prevhit = hit.transform;
    }

    public override void OnReceiveCommand(KeyCode code, object source, object arg)
    {
        RaycastHit hit;
        if (pl.PushCast(out hit, 2.8f))
        {
            var wall = hit.transform.GetComponent<CustomizedWall>();
            if (wall == null || wall.id != id)
                return;
            // PlaceWall alone decides whether the cell takes the tile; on refusal, error 171 shows
            // and no use is spent.
            if (!wall.PlaceWall(hit.triangleIndex, wallid))
            {
                Sing<ErrorHandler>.get.ShowError(171, ErrorType.Neutral, false);
            }
            else
            {
                var gridel = wall.GetCell(hit.triangleIndex);
                if(particle != null)
                {
                    var obj = Instantiate(particle.gameObject);
                    obj.transform.position = wall.transform.TransformPoint(new Vector3(gridel.bounds.center.x, 0f, gridel.bounds.center.y));
                    obj.transform.rotation = Quaternion.LookRotation(hit.transform.forward, hit.normal);
                    var shp = obj.GetComponent<ParticleSystem>().shape;
                    shp.scale = new Vector3(gridel.bounds.size.x * wall.transform.localScale.x, gridel.bounds.size.y * wall.transform.localScale.y, 1f);
                }
                pl.PlaySound(sound, 0.6f);
                currentUse--;
                // The last use removes the item through the player instead of rebuilding its mesh.
                if(currentUse <= 0)
                {
                    pl.DestroyItem(transform);
                }
                else
                    UpdateMesh();
            }
        }
    }
}
