/*
 * Implements a fuel nozzle that the player carries by raycast. While the mouse button is held it
 * follows the camera focus point. When its end touches the home holder or an open fuel Fillable on
 * layer 2, it snaps there through a FixedJoint. Attaching to a fillable calls StartFill and
 * registers a loader callback that detaches it once the fill is gone, closed or over 6 units from
 * the station. Clicking an attached nozzle releases it, and it docks home at start and whenever
 * the enclosing CellLOD is shown.
 */
using UnityEngine;
using System;

public class FuelPistol : Raycast {
    
    Player pl;
    GlobalLoader loader;
    ItemHighlight highlighter;
    Rigidbody rb;
    Quaternion startrot;
    GasStation station;

    Collider selfcollid;

    [SerializeField]
    private AudioClip connectSound, limitSound, disconnectSound;
    [SerializeField]
    private Transform checkPivot;
    [SerializeField]
    private Transform endPivot;
    [SerializeField]
    private Collider homeCheck;
    private AudioSource source;

    /// <summary>
    /// Buffer for the overlap query; overlaps beyond four are not seen.
    /// </summary>
    Collider[] results = new Collider[4];
    float distance = 2.3f;
    /// <summary>
    /// True while the player is carrying the nozzle. EndRaycast restores gravity only in that case.
    /// </summary>
    bool active = true;
    public bool attached = false;
    /// <summary>
    /// Latches a fresh key press within the current raycast, so a button already held while aiming
    /// onto the nozzle does not grab it.
    /// </summary>
    bool clicked = false;
    bool change = true;
    [NonSerialized]
    public Fillable currFill;
    private FixedJoint jnt;
    private static Type typ = typeof(CommandReceiver);
    /// <summary>
    /// The transform last snapped to. Re-attaching is blocked until the end pivot moves more than
    /// 0.4 away, which stops the nozzle from snapping straight back when pulled out.
    /// </summary>
    private Transform lastFill;
    private Vector3 vel;
    private Quaternion rot;

    public void Initialize(GasStation station) {
        this.station = station;
    }

    void Start() {
        source = GetComponent<AudioSource>();
        selfcollid = GetComponent<Collider>();
        startrot = transform.rotation;
        rb = GetComponent<Rigidbody>();
        pl = Sing<Player>.@get;
        loader = Sing<GlobalLoader>.@get;
        highlighter = gameObject.AddComponent<ItemHighlight>();
        highlighter.outlined = false;
        highlighter.SetData(distance, new ItemDescriptor.Code[] { }, CursorType.Default, manualtags);
        highlighter.AddConditionedData(8820, new ItemDescriptor.Code[]{
                new ItemDescriptor.Code(8820, "MouseHit")
            },
            x => {
                return Condition();
            });
        GetComponentInParent<CellLOD>().onShow += (state) => {
            if (state) {
                AttachHome();
            }
        };
        AttachHome();
    }

    public void LimitSound() {
        source.PlayOneShot(limitSound, 0.7f);
    }

    bool Condition() {
        Item a = pl.GetCurrentItem();
        // Passes when the hands are empty or the held item has no CommandReceiver.
        return a == null || pl.GetCurrentItem().GetComponent(typ) == null;
    }

    public override void OnRaycast(float dist) { }

    void AttachHome() {
        if (attached) return;
        source.PlayOneShot(connectSound, 0.3f);
        selfcollid.isTrigger = true;
        currFill = null;
        lastFill = homeCheck.transform;
        rb.velocity = Vector3.zero;
        rb.transform.rotation = homeCheck.transform.rotation;
        // Offsets the body so that checkPivot, not the body origin, lands on the target. For
        // example, a pivot 0.2 ahead of the body places the body 0.2 behind the holder.
        rb.transform.position = homeCheck.transform.position - (checkPivot.transform.position - rb.transform.position);
        attached = true;
        if ((jnt = GetComponent<FixedJoint>()) == null) jnt = gameObject.AddComponent<FixedJoint>();
        jnt.connectedBody = homeCheck.attachedRigidbody;
    }

    void Attach(Fillable fl) {
        if (attached)
            return;

        source.PlayOneShot(connectSound, 0.3f);

        if ((jnt = GetComponent<FixedJoint>()) == null) jnt = gameObject.AddComponent<FixedJoint>();
        currFill = fl;

        station.StartFill();

        lastFill = fl.transform;
        selfcollid.isTrigger = true;
        rb.velocity = Vector3.zero;
        // Uses the same pivot offset as AttachHome but keeps the current rotation.
        rb.transform.position = fl.transform.position - (checkPivot.transform.position - rb.transform.position);
        attached = true;
        jnt.connectedBody = fl.rb;
        loader.Updater(() => {
            // Checked through the loader each time it runs. It detaches and returns true when the
            // fill is missing, closed or too far from the station, and returns false otherwise.
            if (currFill == null || !attached || currFill.closed || (station.transform.position - transform.position).magnitude > 6) {
                if (currFill != null)
                    rb.transform.position += currFill.transform.right * 0.3f;
                UnAttach();
                return true;
            }
            return false;
        });
    }

    void UnAttach() {
        if (!attached) return;

        source.PlayOneShot(disconnectSound, 0.3f);

        if (jnt != null) Destroy(jnt);
        selfcollid.isTrigger = false;
        attached = false;
        station.EndFill();
        currFill = null;
    }

    public override void DuringCast(float dist) {
        // The focus point is taken before the base cast logic runs.
        Vector3 a = pl.GetCameraFocusPosition(1.2f);
        base.DuringCast(dist);
        clicked |= Input.GetKeyDown(Controls.MouseHit);
        if (dist > distance || !Condition() || !Input.GetKey(Controls.MouseHit) || !clicked) {
            EndRaycast(0);
        } else {
            if (attached) {
                // This only releases the nozzle. Because clicked stays latched, holding the button
                // on later frames picks it up through the else branch.
                UnAttach();
            } else {
                if ((station.transform.position - a).magnitude > 6) {
                    // Pulls the nozzle back along the same direction to 4 units from the station
                    // and drops it. For example, an offset of 7 becomes 4.
                    transform.position = station.transform.position + Vector3.ClampMagnitude(transform.position - station.transform.position, 4);
                    EndRaycast(0);
                }
                else {
                    // Gravity is switched off only on the first frame of a grab.
                    if (!active) {
                        rb.useGravity = false;
                    }
                    change = true;
                    rb.position = a;
                    rb.rotation = pl.cam.transform.rotation * startrot * Quaternion.Euler(0, 90, 20);
                    active = true;

                    if (lastFill != null && (lastFill.transform.position - endPivot.position).magnitude > 0.4f) {
                        lastFill = null;
                    }
                    int c;
                    // Only layer 2 is queried, within a 0.1 radius around the end pivot.
                    if ((c = Physics.OverlapSphereNonAlloc(endPivot.transform.position, 0.1f, results, 1 << 2)) > 0) {
                        for (int i = 0; i < c; i++) {
                            if (results[i] == homeCheck && lastFill == null) {
                                EndRaycast(0);
                                lastFill = homeCheck.transform;
                                AttachHome();
                                return;
                            } else {
                                Fillable fl;
                                // Only open fuel containers qualify, and only once lastFill has
                                // been cleared.
                                if ((fl = results[i].GetComponent<Fillable>()) != null && fl.filltyp == FillType.Fuel && !fl.closed && lastFill == null) {
                                    EndRaycast(0);
                                    Attach(fl);
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    public override void EndRaycast(float dist) {
        base.EndRaycast(dist);
        // Gravity is restored only if the nozzle was being carried; the click latch is cleared in
        // every case.
        if (active) {
            rb.useGravity = true;
        }
        clicked = false;
        active = false;
    }


}
