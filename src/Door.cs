/*
 * Interactive door that toggles when the player raycasts it within castdistance. In kinematic mode
 * OpCl runs cor, which swings root between the closed and open rotations along animCurve with its
 * colliders set as triggers, then may schedule an automatic close. In dynamic mode OnRaycast flips
 * closed and opclCheck drives a ConfigurableJoint toward the target with a spring, ending when it
 * arrives, stalls or times out. Both modes run through SingleCoroutine wrappers and refresh the
 * ItemHighlight prompt, and Start must run first because it builds the rotations, audio source,
 * wrappers and highlighter.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;

public class Door : Raycast
{
    public UnityEvent onopen;
    public UnityEvent onclose;

    public Transform root;
    public Transform tracker;

    public Vector3 openrt;
    public Vector3 closert;
    public Vector3 rotateAxis;
    private Quaternion openrot;
    private Quaternion closerot;
    /// <summary>
    /// Used only in dynamic mode as the arrival check against root.localRotation; openrot and
    /// closerot are the joint targets.
    /// </summary>
    private Quaternion compopenrot;
    private Quaternion compcloserot;

    public bool @dynamic = false;

    public bool isclosed { get => closed; }

    public AnimationCurve animCurve;

    private SingleCoroutine openclose;
    private SingleCoroutine autoclose;

    public CursorType crstyp = CursorType.Door;


    private Collider[] coll;
    public float castdistance = 2.2f;


    public float opentime = 0.35f;

    public AudioClip opensound;
    public AudioClip closesound;

    public float volume = 0.25f;

    public bool closeauto = true;

    /// <summary>
    /// In dynamic mode this is flipped before opclCheck, so it holds the target state; cor reads it
    /// as the state before the swing.
    /// </summary>
    private bool closed = true;

    public bool actuallyClosed { get {
            // Closed within 25 degrees, whatever the closed flag says.
            return Quaternion.Angle(root.localRotation, closerot) < 25; } }

    public bool hold = false;

    Rigidbody rb;

    private const float doorForce = 3000;
    ItemHighlight highlighter;
    AudioSource source;

    public bool withoutline = true;

    public override void OnRaycast(float dist)
    {
        // Raycasts from farther than castdistance are ignored.
        if (dist > castdistance)
            return;

        if (@dynamic) {
            closed = !closed;
            openclose.StartCoroutine(opclCheck(), () => { });
        }
        else OpCl();
    }


    private float getAngle(Quaternion rot1,Quaternion rot2)
    {
        return Mathf.Abs(rot1.eulerAngles.maxValue() - rot2.eulerAngles.maxValue());
    }

    ConfigurableJoint joint;

    IEnumerator opclCheck()
    {
        Quaternion rot = openrot;
        Quaternion comprot = compopenrot;

        // Ending closed shows code 8799 and ending open 8800; cor uses the opposite test because
        // there closed is the pre-swing state.
        highlighter.UpdateData(new ItemDescriptor.Code[] { new ItemDescriptor.Code((closed) ? 8799 : 8800, "Interact") }, crstyp);

        if (closed)
        {
            rot = closerot;
            comprot = compcloserot;
        }

        float timer = 0;

        SetTargetRot(rot);
        SetDrive(doorForce);


        // The open sound plays only when the door starts within 1 degree of closed.
        if (!closed && Quaternion.Angle(closerot, root.localRotation) < 1)
        {
            source.PlayOneShot(opensound, volume);
        }

        Quaternion lastrot = root.localRotation;

        int times = 0;
        int timesSetter = 0;

        // Compared with Time.fixedTime so the stall check runs once per physics step while the
        // loop runs each frame.
        float fixedtme = Time.fixedTime;

        while (timer < 1)
        {
            timer += TrueTime.deltaTime;

            if (!Mathf.Approximately(fixedtme, Time.fixedTime))
            {
                timesSetter = 0;
                if (Quaternion.Angle(lastrot, root.localRotation) / Time.fixedDeltaTime < 15) //excludes door 1/4 falling down when momentum is small
                {
                    // Each still physics step adds one and a moving step resets the count, so the
                    // fourth still step in a row ends the move with the weak 200 drive.
                    timesSetter = times + 1;
                    if (timesSetter > 3)
                    {
                        timesSetter = 0;
                        openclose.EndCoroutine();
                        SetDrive(200);
                        yield break;
                    }
                }
                lastrot = root.localRotation;
                times = timesSetter;
            }

            fixedtme = Time.fixedTime;

            // On arrival the drive drops to 200, or to 9000 with the close sound when shutting.
            if(Quaternion.Angle(comprot, root.localRotation) < 1)
            {
                openclose.EndCoroutine();
                SetDrive(200);

                if (closed)
                {
                    source.PlayOneShot(closesound, volume);
                    SetDrive(9000);
                }
                yield break;
            }
            yield return null;
        }

        // After one second of TrueTime with no arrival or stall, the doorForce drive stays in
        // place.
        openclose.EndCoroutine();
    }

    private void OpCl()
    {

        openclose.StartCoroutine(cor(), () => {
            // Runs once cor finishes: colliders become solid again, the state flips, and only an
            // opened door arms the automatic close.
            coll.Modify(x => x.isTrigger = false);
            closed = !closed;
            if (!closed && closeauto)
            {
                autoclose.StartCoroutine(autocl());
            }
        } );
    }

    IEnumerator autocl()
    {
        // A realtime wait, so the 2.5 s delay ignores Time.timeScale.
        yield return new WaitForSecondsRealtime(2.5f);
        if(!closed)
            OpCl();
        autoclose.EndCoroutine();
    }

    IEnumerator cor()
    {
        autoclose.Reset();
        openclose.Reset();

        // Only colliders attached to the door's rigidbody, collected in Start, become triggers
        // during the swing.
        coll.Modify(x => x.isTrigger = true);

        if (closed)
        {
            source.PlayOneShot(opensound,volume);
            onopen.Invoke();
        }

        float allangle = Quaternion.Angle(openrot, closerot);

        highlighter.UpdateData(new ItemDescriptor.Code[] { new ItemDescriptor.Code((closed) ? 8800 : 8799, "Interact") }, crstyp);

        Quaternion from = (closed) ? closerot : openrot;
        Quaternion to = (closed) ? openrot : closerot;

        // Starts from the remaining angle, so reversing mid-swing continues smoothly. Example: 90
        // degrees total, 30 left gives sT = 0.667 × 0.35 ≈ 0.233 s, leaving about 0.117 s to
        // animate.
        float sT = 1 - Quaternion.Angle(to, root.localRotation) / allangle;
        sT *= opentime;

        while(sT < opentime)
        {
            sT += Time.deltaTime;
            float delta = animCurve.Evaluate(sT / opentime);
            // LerpUnclamped lets the curve overshoot the target.
            root.localRotation = Quaternion.LerpUnclamped(from, to, delta);
            yield return null;
        }

        // Snapping removes any overshoot from the final frame.
        root.localRotation = to;

        // closed is still the pre-swing value, so false here means the door has just shut.
        if (!closed)
        {
            source.PlayOneShot(closesound, volume + 0.05f);
            onclose.Invoke();
        }
        openclose.EndCoroutine();
    }

    private void SetTargetRot(Quaternion rot)
    {
        joint.targetRotation = rot;
    }

    private void SetDrive(float spr)
    {
        // While hold is set the spring never falls below doorForce, so the 200 rest drive becomes
        // 3000.
        if (hold && spr < doorForce)
            spr = doorForce;

        // Example: mass 20 turns 3000 into a 6000 spring with a 600 damper.
        spr *= rb.mass / 10;

        joint.angularXDrive = new JointDrive() { positionSpring = spr, positionDamper = spr / 10, maximumForce = float.PositiveInfinity };
        joint.angularYZDrive = new JointDrive() { positionSpring = spr, positionDamper = spr / 10, maximumForce = float.PositiveInfinity };
    }

    // Start is called before the first frame update
    private void Start()
    {

        if (root == null)
            root = transform;

        if ((source = root.GetComponent<AudioSource>()) == null)
            source = root.gameObject.AddComponent<AudioSource>();

        rb = root.GetComponent<Rigidbody>();
        openrot = Quaternion.Euler(openrt);
        closerot = Quaternion.Euler(closert);

        compopenrot = Quaternion.Euler(rotateAxis.x * openrt.maxValue(), rotateAxis.y * openrt.maxValue(), rotateAxis.z * openrt.maxValue());
        compcloserot = Quaternion.Euler(rotateAxis.x * closert.maxValue(), rotateAxis.y * closert.maxValue(), rotateAxis.z * closert.maxValue());

        if (@dynamic)
        {
            joint = root.GetComponent<ConfigurableJoint>();
            SetTargetRot(closerot);
            SetDrive(9000);
        }

        autoclose = new SingleCoroutine(this);

        coll = root.GetComponentsInChildren<Collider>().Where(x => x.attachedRigidbody == rb).ToArray();

        openclose = new SingleCoroutine(this);
        
        highlighter = gameObject.AddComponent<ItemHighlight>();
        highlighter.outlined = withoutline;
        highlighter.SetData(castdistance, new ItemDescriptor.Code[] { new ItemDescriptor.Code(8799, "Interact") }, crstyp, manualtags);

        if (tracker != null)
        {
            Sing<GlobalLoader>.get.Updater(() => {
                Vector3 data = root.localEulerAngles;
                // rotateAxis masks which axes of root's euler angles the tracker copies each
                // update.
                tracker.localEulerAngles = new Vector3(rotateAxis.x * data.x, rotateAxis.y * data.y, rotateAxis.z * data.z);
                return false;
            });
        }
    }
}
