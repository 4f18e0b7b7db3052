/*
 * Lets the player drag an unattached trailer while aiming at it within 3 units, and attach or
 * detach it with the MouseHit control. Holding the control adds a ConfigurableJoint that ties the
 * trailer to a kinematic hand pivot, which is eased toward a point in front of the camera; a
 * TrailerAttachable found near this transform drops the joint and attaches. The casting flag makes
 * EndRaycast act once per cast.
 */
using UnityEngine;

public class TrailerManager : Raycast {
	private float dist = 3f;
	private bool casting = false;
	private bool prevat = false;

	private ItemDescriptor highl;
	private ItemDescriptor.Code[][] cachedCodes;
	private TrailerBehaviour beh;
	private Player pl;

	private void Start() {
		pl = Sing<Player>.get;
		cachColl = new Collider[5];
		beh = GetComponentInParent<TrailerBehaviour>();
		// Index 0 is the hint shown while detached, index 1 while attached.
		cachedCodes = new ItemDescriptor.Code[][] {
			new ItemDescriptor.Code[] {
				new ItemDescriptor.Code(172, "MouseHit")
			},
			new ItemDescriptor.Code[] {
				new ItemDescriptor.Code(173, "MouseHit")
			}
		};
		highl = gameObject.AddComponent<ItemDescriptor>();
		highl.UpdateData(cachedCodes[0], CursorType.Take);
		prevat = beh.attached;
		// The pivot is a kinematic body on its own GameObject, so moving its transform drags the
		// jointed trailer.
		handpivot = new GameObject("handpivot").AddComponent<Rigidbody>();
		handpivot.isKinematic = true;
	}
	public override void OnRaycast(float dist) {
	}
	private void OnDestroy() {
		if(handpivot != null) {
			Destroy(handpivot);
			handpivot = null;
		}
	}
	private void Attach(TrailerAttachable atch) {
		beh.Attach(atch);
		lastcld = atch;
	}
	private void DestroyPivotJoint() {
		if(jnt != null) {
			// DestroyImmediate removes the joint at once, before Attach runs in the same frame.
			DestroyImmediate(jnt);
			jnt = null;
		}
	}
	public override void DuringCast(float dist) {
		if(dist > this.dist) {
			EndRaycast(0f);
			return;
		}
		base.DuringCast(dist);
		casting = true;
		highl.Show();
		// The hint is rebuilt only when the attached state changed since the last frame.
		if(prevat != beh.attached) {
			if(beh.attached) {
				highl.UpdateData(cachedCodes[1], CursorType.Take);
			} else {
				highl.UpdateData(cachedCodes[0], CursorType.Take);
			}
		}
		prevat = beh.attached;
		if(beh.attached) {
			if(Input.GetKeyDown(Controls.MouseHit)) {
				beh.Detach();
			}
		} else {
			if(Input.GetKey(Controls.MouseHit)) {
				if(jnt == null) {
					jnt = beh.gameObject.AddComponent<ConfigurableJoint>();
					jnt.breakForce = 300000f;
					jnt.axis = new Vector3(0f, 1f, 0f);
					jnt.anchor = new Vector3(0f, 0f, 2.73f);
					// Locking all three linear axes pins the anchor point to the pivot body while
					// rotation stays free.
					jnt.xMotion = ConfigurableJointMotion.Locked;
					jnt.yMotion = ConfigurableJointMotion.Locked;
					jnt.zMotion = ConfigurableJointMotion.Locked;
					handpivot.transform.position = transform.position;
					jnt.connectedBody = handpivot;
				}
				Quaternion normRot = Quaternion.LookRotation(Vector3.Cross(beh.hitnormal, -pl.transform.right));
				Vector3 norm = Utils.eulerRotation(Quaternion.LookRotation(Quaternion.Inverse(normRot) * pl.cam.transform.forward));
				// The pitch is clamped to 20–50 degrees; the pivot then moves at most 0.02 units
				// per call toward a point 2 units from the camera along that direction.
				norm.x = Mathf.Clamp(norm.x, 20f, 50f);
				handpivot.transform.position = Vector3.MoveTowards(handpivot.transform.position, pl.cam.transform.position + normRot * Quaternion.Euler(norm) * Vector3.forward * 2f, 0.02f);
				
				// Only five colliders fit in cachColl; checked entries are nulled so a later query
				// with fewer hits does not read them again.
				Physics.OverlapSphereNonAlloc(transform.position, 0.2f, cachColl);
				bool found = false;
				TrailerAttachable atch;
				for(int i = 0; i < cachColl.Length; i++) {
					if(cachColl[i] != null && (atch = cachColl[i].transform.GetComponent<TrailerAttachable>()) != null) {
						found = true;
						// lastcld keeps the same attachable from being attached again every frame
						// while it stays within reach.
						if(lastcld != atch) {
							DestroyPivotJoint();
							Attach(atch);
						}
						cachColl[i] = null;
						break;
					}
					cachColl[i] = null;
				}
				if(!found) lastcld = null;
			} else {
				DestroyPivotJoint();
			}
		}
	}
	public override void EndRaycast(float dist) {
		if(!casting) return;
		base.EndRaycast(dist);
		casting = false;
		highl.Hide();
		DestroyPivotJoint();
	}
	private Collider[] cachColl;
	private Rigidbody handpivot;
	private ConfigurableJoint jnt;
	private TrailerAttachable lastcld;
}
