/*
 * Simulates one raycast suspension wheel each physics step: it measures the distance to the ground
 * and applies spring, damper, sideways grip and optional brake force to the parent Rigidbody at
 * the hit point. It then spins the visual wheel and sets its height. When the ray misses,
 * hitnormal stays up and the wheel hangs at full extension.
 */
using UnityEngine;

public class TrailerWheel : MonoBehaviour {
	[HideInInspector] public bool landed = false;
	[Header("Suspension")]
	public float restLength;
	public float springTravel;
	public float springStiffness;
	public float damperStiffness;
	private float minLength;
	private float maxLength;

	private float lastLength;
	private float springLength;
	private float wheelSpringLength;
	private float springVelocity;
	private float springForce;
	private float damperForce;
	private Vector3 suspensionForce;
	private Vector3 wheelVelocityLS;
	private float Fy;
	private float Fx;
	private float wheelAngle;

	[Header("Wheel")]
	public float wheelRadius;
	public Vector3 hitnormal;
	public Vector3 hitpoint;
	public Transform origWheel;
	private Rigidbody rb;
	private TrailerBehaviour beh;
	private void Start() {
		rb = GetComponentInParent<Rigidbody>();
		// With restLength 0.5 and springTravel 0.2 the spring stays between 0.3 and 0.7, and the
		// ray reaches wheelRadius + 0.7.
		minLength = restLength - springTravel;
		maxLength = restLength + springTravel;
		beh = GetComponentInParent<TrailerBehaviour>();
	}
	private void FixedUpdate() {
		hitnormal = Vector3.up;
		landed = false;
		// Off the ground wheelSpringLength stays at maxLength, so the first contact measures
		// compression from full extension.
		lastLength = wheelSpringLength;
		wheelSpringLength = maxLength;
		if(Physics.Raycast(transform.position, -transform.up, out var hit, wheelRadius + maxLength, CachedLayers.pushCastLayer1, QueryTriggerInteraction.Ignore)) {
			hitnormal = hit.normal;
			hitpoint = hit.point;
			springLength = hit.distance - wheelRadius;
			springLength = Mathf.Clamp(springLength, minLength, maxLength);
			// Positive while compressing: going from 0.50 to 0.48 in a 0.02 s step gives 1, which
			// adds to the spring push.
			springVelocity = (lastLength - springLength) / Time.fixedDeltaTime;
			springForce = springStiffness * Utils.ZeroClamp(restLength - springLength);
			damperForce = damperStiffness * springVelocity;
			float dot = Vector3.Dot(Vector3.up, hit.normal);
			// Turns the push direction from the surface normal toward world up, or down for a
			// downward normal, by |dot|/0.8 passed through Utils.UpClamp with 1.
			Vector3 toWheel = hit.normal + (Mathf.Sign(dot) * Vector3.up - hit.normal) * Utils.UpClamp(Mathf.Abs(dot) / 0.8f, 1f);
			origWheel.Rotate(beh.moveDirection * Vector3.right * (beh.longitSpeed/wheelRadius), Space.Self);
			suspensionForce = (springForce + damperForce) * toWheel;
			wheelVelocityLS = transform.InverseTransformDirection(rb.GetPointVelocity(hit.point));
			// Sideways grip scales local sideways velocity by the spring force and opposes it,
			// capped at 8000 either way.
			Fy = Mathf.Clamp(wheelVelocityLS.x * springForce, -8000f, 8000f);
			Fx = 0f;
			if(beh.brake) Fx = Mathf.Clamp(wheelVelocityLS.z * 300f, -300f, 300f);
			rb.AddForceAtPosition(suspensionForce + Fx * -transform.forward + Fy * -transform.right, hit.point);
			wheelSpringLength = springLength;
			landed = true;
		}
		Vector3 reference = origWheel.transform.localPosition;
		reference.y = transform.localPosition.y - wheelSpringLength;
		origWheel.transform.localPosition = reference;
	}
}
