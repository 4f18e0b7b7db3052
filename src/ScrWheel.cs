using UnityEngine;

/// <summary>
/// Raycast suspension for one car wheel, like TrailerWheel's, plus steering, engine drive and
/// brakes from ScrCarController. Forces go to the car's Rigidbody at the ground contact point.
/// </summary>
public class ScrWheel : MonoBehaviour
{
    public bool wheelFrontLeft, wheelFrontRight;
    [HideInInspector] public float steerAngle;
    /// <summary>
    /// Set by the car each frame: brake_ 1 brakes, Torqued 1 makes the engine drive this wheel.
    /// </summary>
    [HideInInspector] public float brake_, Torqued;
    /// <summary>
    /// 1 while the wheel touches the ground, else 0, so the car can average it over wheels.
    /// </summary>
    [HideInInspector] public float grounded;

    [Header("Suspension")]
    public float restLength;
    public float springTravel;
    public float springStiffness;
    public float damperStiffness;

    [Header("Wheel")]
    public float wheelRadius;
    public Transform origWheel;

    private Rigidbody rb;
    private ScrCarController car;
    private Quaternion startRot;
    private float springLength, spin;
    private Vector3 wheelVelocityLS;

    private void Start()
    {
        rb = GetComponentInParent<Rigidbody>();
        car = GetComponentInParent<ScrCarController>();
        startRot = transform.localRotation;
        springLength = restLength + springTravel;
    }

    /// <summary>
    /// The ground speed of this wheel in the car's rpm scale: equal to rpm while the wheel rolls
    /// without slipping.
    /// </summary>
    public float GetDrift()
    {
        return Mathf.Abs(wheelVelocityLS.z) / car.GetRecommendSpeed();
    }

    /// <summary>
    /// 1 while the wheel rolls straight, down to 0 as it slides sideways; the car squeals below 0.85.
    /// </summary>
    public float GetDriftSound()
    {
        return 1f - grounded * Mathf.Clamp01(Mathf.Abs(wheelVelocityLS.x) / Mathf.Max(wheelVelocityLS.magnitude, 1f));
    }

    private void FixedUpdate()
    {
        transform.localRotation = startRot * Quaternion.Euler(0f, steerAngle, 0f);
        float minLength = restLength - springTravel, maxLength = restLength + springTravel;
        float lastLength = springLength;
        springLength = maxLength;
        grounded = 0f;
        wheelVelocityLS = Vector3.zero;
        if (Physics.Raycast(transform.position, -transform.up, out var hit, wheelRadius + maxLength, CachedLayers.pushCastLayer1, QueryTriggerInteraction.Ignore))
        {
            grounded = 1f;
            springLength = Mathf.Clamp(hit.distance - wheelRadius, minLength, maxLength);
            // The spring only pushes; the damper resists compression speed.
            float load = springStiffness * Utils.ZeroClamp(restLength - springLength);
            float suspension = load + damperStiffness * (lastLength - springLength) / Time.fixedDeltaTime;
            wheelVelocityLS = transform.InverseTransformDirection(rb.GetPointVelocity(hit.point));
            float grip = car.stiffness[this] * load;
            // Drive follows throttle, the gear's force and the engine curve at the current rpm,
            // and stops while a gear change is under way.
            float drive = car.verticalAxis * Torqued * car.gearchVol * car.gearForce[car.currentGear] * car.engineRoar.Evaluate(car.rpm) * grip;
            float brake = brake_ * car.brakeCurve.Evaluate(car.speedCoeff) * Mathf.Clamp(wheelVelocityLS.z, -1f, 1f) * load;
            float side = Mathf.Clamp(wheelVelocityLS.x * grip, -8000f, 8000f);
            rb.AddForceAtPosition(suspension * hit.normal + (drive - brake) * transform.forward - side * transform.right, hit.point);
        }
        // The visible wheel hangs at the spring's length and spins with the car's road speed.
        spin += Mathf.Sign(car.directionDot) * car.GetWheelVelocity() / wheelRadius * Time.fixedDeltaTime;
        Vector3 pos = origWheel.localPosition;
        pos.y = transform.localPosition.y - springLength;
        origWheel.localPosition = pos;
        origWheel.localRotation = transform.localRotation * Quaternion.Euler(spin, 0f, 0f);
    }
}
