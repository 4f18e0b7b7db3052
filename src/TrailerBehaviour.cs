/*
 * Trailer body that hitches to a TrailerAttachable with a ConfigurableJoint and reports its own
 * motion. It stays kinematic until Utils.LateStart re-enables physics, and its colliders on
 * different rigidbodies ignore each other. Attach snaps the anchor onto the pivot, locking
 * position while limiting rotation, and Detach removes the joint. FixedUpdate derives movement
 * along the forward axis and averages the wheels' ground contact.
 */
using UnityEngine;

public class TrailerBehaviour : MonoBehaviour
{
    public int id = 0;
    public Transform centerOfMass;
    public bool brake = true;
    [HideInInspector]
    public Rigidbody rb;
    Collider[] collids;

    TrailerWheel[] wheels; //Колёса прицепа

    public Vector3 anchor;
    [HideInInspector]
    public float moveDot, moveDirection, longitSpeed;
    public AudioClip attachSnd;
    public AudioClip detachSnd;
    AudioSource src;
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        rb.isKinematic = true;
        checkBox.Initiailize(transform);
    }
    private void Start()
    {
        Utils.LateStart(2, () => rb.isKinematic = false);
        src = GetComponent<AudioSource>();
        // localPosition is in the parent's space, so this matches the rigidbody's local space only
        // when centerOfMass is a direct child.
        rb.centerOfMass = centerOfMass.localPosition;
        collids = GetComponentsInChildren<Collider>();
        // Visits each pair once, so 3 colliders give (0,1), (0,2) and (1,2); pairs sharing a
        // rigidbody are left alone.
        for (int i = 0; i < collids.Length - 1; i++)
        {
            for (int j = i + 1; j < collids.Length; j++)
            {
                if (collids[i].attachedRigidbody != collids[j].attachedRigidbody) Physics.IgnoreCollision(collids[i], collids[j]);
            }
        }
        wheels = GetComponentsInChildren<TrailerWheel>();
    }

    public TransportBox checkBox;

    ConfigurableJoint joint;
    TrailerAttachable attch;
    public bool attached => joint != null;
    public void Attach(TrailerAttachable attachbl)
    {
        attch = attachbl;
        attachbl.NotifyAttach(this);
        joint = GetComponent<ConfigurableJoint>();
        if (joint == null) joint = gameObject.AddComponent<ConfigurableJoint>();

        // Places the body so its anchor, rotated into world space, lands on the pivot before the
        // joint takes over.
        transform.position = (attachbl.attachPivot.position - transform.TransformDirection(anchor));
        joint.connectedBody = attachbl.rootRb;

        // Joint X is local up and joint Y is local right, so the limits below allow ±70° of yaw,
        // 22° of pitch and 10° of roll.
        joint.axis = new Vector3(0, 1, 0);
        joint.secondaryAxis = new Vector3(1, 0, 0);
        joint.autoConfigureConnectedAnchor = true;
        joint.anchor = anchor;

        joint.xMotion = ConfigurableJointMotion.Locked;
        joint.yMotion = ConfigurableJointMotion.Locked;
        joint.zMotion = ConfigurableJointMotion.Locked;

        joint.angularYMotion = ConfigurableJointMotion.Limited;
        joint.angularXMotion = ConfigurableJointMotion.Limited;

        joint.angularYLimit = new SoftJointLimit { limit = 22f };
        joint.lowAngularXLimit = new SoftJointLimit { limit = -70 };
        joint.highAngularXLimit = new SoftJointLimit { limit = 70 };
        joint.angularZMotion = ConfigurableJointMotion.Limited;
        joint.angularZLimit = new SoftJointLimit { limit = 10 };

        src.PlayOneShot(attachSnd, 0.5f);
    }

    public void Detach()
    {
        if (joint == null) return;
        // Listeners hear the detach while the joint still exists.
        attch.NotifyDetach(this);
        Destroy(joint);
        joint = null;
        src.PlayOneShot(detachSnd, 0.5f);
    }

    public Vector3 hitnormal { get; private set; }
    public Vector3 hitpoint { get; private set; }

    private void FixedUpdate()
    {
        // moveDot is the cosine between velocity and forward; at rest, velocity.normalized is zero
        // and Mathf.Sign(0) gives 1, so moveDirection reads forward. longitSpeed is never
        // negative, since the sign lives in moveDirection: velocity (0,0,-3) with forward (0,0,1)
        // gives -1 and 3.
        moveDot = Vector3.Dot(rb.velocity.normalized, transform.forward);
        moveDirection = Mathf.Sign(moveDot);
        longitSpeed = Vector3.Project(rb.velocity, transform.forward).magnitude;

        hitnormal = Vector3.zero;
        hitpoint = Vector3.zero;
        // Hit normal and hit point are averaged over the wheels found in Start.
        wheels.Modify(x =>
        {
            hitnormal += x.hitnormal;
            hitpoint += x.hitpoint;
        });
        hitnormal /= wheels.Length;
        hitpoint /= wheels.Length;
    }
}
