/*
 * Runs one fuel pump: a simulated hose, a dispensing loop and its sound. Awake builds a chain of
 * 15 jointed rigidbodies between the station and pistol pivots, and LateUpdate rebuilds a tube
 * mesh from their positions while the chain is awake. InitializeStation, called by the owning
 * Refueller, binds the station to its order slot. StartFill and EndFill subscribe Filling and Fade
 * to the Refueller's proceed event, so both run once per physics step until they unsubscribe.
 */
using UnityEngine;
using static UnityEngine.Object;
using TMPro;

[RequireComponent(typeof(CellLOD))]
[RequireComponent(typeof(AudioSource))]
public class GasStation : MonoBehaviour {
    [SerializeField] private Rigidbody pistolPivot;
    [SerializeField] private Rigidbody stationPivot;
    [SerializeField] private FuelPistol pistol;
    Rigidbody[] points;

    [SerializeField] Vector3 stRot;

    public int wireResolution = 8;
    public int wireDivisions;
    public float depth;
    Vector3[] cachedCircle;
    (Vector3, Vector3)[] tangents;

    Mesh mesh;
    public Transform wireBindObject;

    public TextMeshPro cost;
    public TextMeshPro liters;
    public TextMeshPro sum;

    [SerializeField] MeshFilter stationNumber;
    [SerializeField] Sprite numberSprite;

    CellLOD lod;

    AudioSource source;

    Refueller fueller;

    int id = 0;

    float targetVal = 0f;

    float vlm = 0.4f;

    bool limitSound = false;

    bool filling = false;

    bool doupdate = false;

    const float speed = 2f;

    GlobalLoader loader;

    float timer = 0;
    float fadetime = 0;

    System.Func<float, bool> fillact;


    public void InitializeStation(Refueller fueller, int id) {
        this.id = id;
        this.fueller = fueller;

        cost.text = fueller.litreCost.ToString();

        pistol.Initialize(this);

        Mesh mesh = new Mesh();
        mesh.vertices = new Vector3[] {
            new Vector3(-1f, 1f),
            new Vector3(1f, 1f),
            new Vector3(-1f, -1f),
            new Vector3(1f, -1f),
        };
        mesh.uv = numberSprite.uv;
        mesh.triangles = new int[] { 0, 1, 3, 2, 0, 3 };
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();

        stationNumber.sharedMesh = mesh;
    }

    /// <summary>
    /// Lerps volume from 1 - targetVal to targetVal over fadetime (0 to 1 on start, 1 to 0 on
    /// stop). Once time is up it sets the final level, plays any deferred limit sound, unsubscribes
    /// itself and stops the source when the target is silence.
    /// </summary>
    void Fade() {
        if (timer > fadetime) {
            if (limitSound) {
                pistol.LimitSound();
                limitSound = false;
            }
            source.volume = targetVal * vlm;
            fueller.proceed -= Fade;
            if (targetVal < 0.01f) source.Stop();
        } else {
            source.volume = Mathf.Lerp(1f - targetVal, targetVal, timer / fadetime) * vlm;
            timer += Time.fixedDeltaTime;
        }
    }

    void Filling() {
        // Litres dispensed per physics step: with a 0.02 s fixed step, 0.04 l, so about 2 litres
        // per second.
        var timej = Time.fixedDeltaTime * speed;
        // Item1 is the litres still due and Item2 the litres ordered. A remainder under 0.01 is
        // snapped to 0 so that AddOrder accepts a new order; a false return from fillact also ends
        // the fill.
        if (!fillact(timej) || fueller.orders[id].Item1 <= 0.01f) {
            if (fueller.orders[id].Item1 <= 0.01f) fueller.orders[id].Item1 = 0;
            limitSound = true;
            EndFill();
        } else {
            fueller.orders[id].Item1 -= timej;
            // Shows the litres already dispensed: 10 ordered with 6.5 left gives 3.5 l, and a sum
            // of 7 at a litre cost of 2.
            sum.text = System.Math.Round((fueller.orders[id].Item2 - fueller.orders[id].Item1) * fueller.litreCost, 1).ToString();
            liters.text = System.Math.Round(fueller.orders[id].Item2 - fueller.orders[id].Item1, 1).ToString();
        }
    }

    /// <summary>
    /// Starts only when not already filling, when the pistol has a filler that grants the request,
    /// and when litres are still due.
    /// </summary>
    public void StartFill() {
        if (filling || pistol.currFill == null || !pistol.currFill.Request()) return;
        if (fueller.orders[id].Item1 <= 0.01f) return;
        filling = true;
        timer = 0f;
        fadetime = 0.1f;
        targetVal = 1f;
        // Removing before adding leaves exactly one subscription, even if Fade from an earlier
        // stop is still attached.
        fueller.proceed -= Fade;
        fueller.proceed += Fade;
        source.Play();
        fillact = pistol.currFill.Open();
        fueller.proceed -= Filling;
        fueller.proceed += Filling;
    }

    public void EndFill() {
        if (!filling) return;
        filling = false;
        timer = 0f;
        fadetime = 0.1f;
        targetVal = 0f;
        fueller.proceed -= Fade;
        fueller.proceed += Fade;
        // Filling stops at once, but Fade stays subscribed to ramp the volume down.
        fueller.proceed -= Filling;
    }

    void Awake() {
        Utils.LateStart(3, () => {
            transform.parent.localEulerAngles = stRot;
        });

        loader = Sing<GlobalLoader>.get;
        lod = GetComponent<CellLOD>();
        source = GetComponent<AudioSource>();
        mesh = new Mesh();
        mesh.MarkDynamic();
        wireBindObject.gameObject.GetComponent<MeshFilter>().sharedMesh = mesh;


        UpdateCachedCircle();

        // Fixes the segment count at 15, overriding any serialized wireDivisions; tangents, points
        // and the mesh buffers are all sized from it.
        var wireits = this.wireDivisions = 15;
        tangents = new (Vector3, Vector3)[wireits];

        points = new Rigidbody[wireits];
        points[0] = stationPivot;
        points[wireits - 1] = pistolPivot;
        for (int x = 1; x < wireits - 1; ++x) {
            var g = new GameObject(x.ToString()).transform;
            g.parent = transform;
            // Inner points start evenly spaced between the pivots; point 7 of 15 sits at 7/14, the
            // midpoint.
            g.transform.position = Vector3.Lerp(stationPivot.transform.position, pistolPivot.transform.position, x / (float)(wireits - 1));
            var point = g.gameObject.AddComponent<Rigidbody>();
            point.gameObject.layer = LayerMask.NameToLayer("floorSubject");
            point.maxDepenetrationVelocity = 2f;
            point.gameObject.AddComponent<SphereCollider>().radius = 0.08f;
            point.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            point.mass = 1f;
            point.drag = 3f;
            point.solverIterations = 14;

            points[x] = point;
        }
        for (int x = 1; x < wireits - 1; ++x) {
            var joint = points[x].gameObject.AddComponent<ConfigurableJoint>();
            joint.xMotion = ConfigurableJointMotion.Limited;
            joint.yMotion = ConfigurableJointMotion.Limited;
            joint.zMotion = ConfigurableJointMotion.Limited;

            joint.linearLimit = new SoftJointLimit() { limit = 0.2f };
            joint.linearLimitSpring = new SoftJointLimitSpring() { spring = 300, damper = 30 };
            joint.axis = Vector3.right;

            joint.angularYMotion = ConfigurableJointMotion.Locked;
            joint.angularXMotion = ConfigurableJointMotion.Locked;
            joint.angularZMotion = ConfigurableJointMotion.Locked;


            joint.connectedBody = points[x - 1];
            joint.autoConfigureConnectedAnchor = false;
        }

        // Points 1 and 13 become kinematic anchors without colliders, placed under the same
        // parents as the station and pistol pivots so the hose ends follow them. The pistol
        // pivot's existing Joint is then connected to point 13.
        points[1].isKinematic = true;
        points[1].transform.parent = points[0].transform.parent;
        Destroy(points[1].GetComponent<Collider>());
        Destroy(points[wireits - 2].GetComponent<Collider>());

        points[wireits - 2].transform.position = points[wireits - 1].transform.position - Vector3.up * 0.1f;
        points[wireits - 2].isKinematic = true;
        points[wireits - 2].transform.parent = points[wireits - 1].transform.parent;

        var connectjoint = points[wireits - 1].GetComponent<Joint>();
        connectjoint.connectedBody = points[wireits - 2].GetComponent<Rigidbody>();
        connectjoint.autoConfigureConnectedAnchor = false;

        lod.onShow += OnLodShow;

        // With wireResolution 8 this gives 120 vertices and 6 * 14 * 8 = 672 triangle indices.
        vertices = new Vector3[wireResolution * wireDivisions];
        tris = new int[6 * (wireDivisions - 1) * wireResolution];
    }

    void OnDestroy() {
        if (mesh != null) Destroy(mesh);
    }

    /// <summary>
    /// Builds a ring of wireResolution points of radius depth in the XZ plane, each rotated
    /// -360/wireResolution degrees about Y (45 degrees for 8).
    /// </summary>
    void UpdateCachedCircle() {
        cachedCircle = new Vector3[wireResolution];
        cachedCircle[0] = depth * new Vector3(1, 0, 0);
        Quaternion rotation = Quaternion.Euler(0f, -360f / wireResolution, 0f);
        for (int x = 1; x < wireResolution; ++x) {
            cachedCircle[x] = rotation * cachedCircle[x - 1];
        }
    }


    Vector3[] vertices;
    int[] tris;

    void UpdateMesh() {
        // Item1 is the hose direction at each point: a central difference inside, offset pivot
        // positions at the ends. Item2 is a perpendicular made by crossing it with world right.
        tangents[0].Item1 = points[1].transform.position - (points[0].transform.position + points[0].transform.up * 0.08f);
        tangents[0].Item2 = Vector3.Cross(tangents[0].Item1, Vector3.right);
        for (int x = 1; x < tangents.Length - 1; ++x) {
            tangents[x].Item1 = points[x + 1].transform.position - points[x - 1].transform.position;
            tangents[x].Item2 = Vector3.Cross(tangents[x].Item1, Vector3.right);
            // Flipping Item2 to match the sign of the previous point's keeps neighbouring rings
            // from turning 180 degrees and twisting the tube.
            tangents[x].Item2 *= Mathf.Sign(Vector3.Dot(tangents[x].Item2.normalized, tangents[x - 1].Item2.normalized));
        }

        tangents[tangents.Length - 1].Item1 = points[tangents.Length - 1].transform.position + points[tangents.Length - 1].transform.up * 0.1f - points[tangents.Length - 2].transform.position;
        tangents[tangents.Length - 1].Item2 = Vector3.Cross(tangents[tangents.Length - 1].Item1, Vector3.right);
        tangents[tangents.Length - 1].Item2 *= Mathf.Sign(Vector3.Dot(tangents[tangents.Length - 2].Item2.normalized, tangents[tangents.Length - 1].Item2.normalized));

        int id;
        for (int y = 0; y < wireDivisions; ++y) {
            for (int x = 0; x < wireResolution; ++x) {
                id = y * wireResolution + x;
                // LookRotation with up set to the hose direction lays the XZ ring across the hose;
                // positions are taken into wireBindObject's space, where the mesh is rendered.
                vertices[id] = Quaternion.LookRotation(tangents[y].Item2, tangents[y].Item1) * cachedCircle[x] + wireBindObject.InverseTransformPoint(points[y].transform.position);
            }
        }

        id = 0;
        for (int y = 0; y < wireDivisions - 1; ++y)
            for (int x = 0; x < wireResolution; ++x) {
                // Two triangles join vertex x of ring y to ring y+1; the modulo closes the seam,
                // so with 8 sides x = 7 links back to 0.
                tris[id] = y * wireResolution + x;
                tris[id + 1] = (y + 1) * wireResolution + x;
                tris[id + 2] = (y + 1) * wireResolution + (x + 1) % wireResolution;
                tris[id + 3] = y * wireResolution + x;
                tris[id + 4] = (y + 1) * wireResolution + (x + 1) % wireResolution;
                tris[id + 5] = y * wireResolution + (x + 1) % wireResolution;
                id += 6;
            }

        mesh.MarkDynamic();
        mesh.vertices = vertices;
        mesh.triangles = tris;
        mesh.RecalculateNormals();
        mesh.RecalculateBounds();
    }

    void FixedUpdate() {
        // Only point 4 is checked for sleep. The flag defers the rebuild to LateUpdate, once per
        // frame at most.
        if (points[4].IsSleeping()) return;
        doupdate = true;
    }

    void LateUpdate() {
        if (doupdate) {
            UpdateMesh();
            doupdate = false;
        }
    }

    /// <summary>
    /// When the LOD shows the station again during a fill, pump audio is resumed through the
    /// loader's LateAct.
    /// </summary>
    void OnLodShow(bool x) {
        if (x && filling) {
            loader.LateAct(source.Play);
        }
    }
}
