/*
 * Holds a body up on two legs with ray-cast springs. Each physics step casts down from each leg's
 * touch point. On a hit it computes a spring-plus-damping force, pushes the Rigidbody at the hit
 * point and bends that leg's two-joint chain toward the hit with IKBody.
 */
using System;
using UnityEngine;

public class RobotMuscle : MonoBehaviour
{
    Rigidbody rigid;
    public LegData left_leg;
    public LegData right_leg;
    public Transform pointer;

    /// <summary>
    /// Ray length used for the leg casts.
    /// </summary>
    float maxdistance = 1.1f;
    /// <summary>
    /// Length at which the spring term reaches zero.
    /// </summary>
    float heightdistance = 1.1f;
    Transform[] leftik;
    Transform[] rightik;

    Quaternion[] l_strot;
    Quaternion[] r_strot;
    Rigidbody[] activerigids;


    [Serializable]
    public class LegData
    {
        [HideInInspector]
        public float lastlen;

        public Transform touchpoint;
        public Transform leg;

        [HideInInspector]
        public Vector3 hitpoint;
        [HideInInspector]
        public Vector3 vector;

        /// <summary>
        /// Points opposite the cast direction, so a downward cast pushes up.
        /// </summary>
        public Vector3 forcevector
        {
            get { return -vector; }
        }

        public LegData(Transform tchpoint, Transform lg, Vector3 vec)
        {
            touchpoint = tchpoint;
            leg = lg;
            vector = vec;
            lastlen = 0;
        }
    }


    // Start is called before the first frame update
    void Start()
    {
        rigid = GetComponent<Rigidbody>();
        activerigids = GetComponentsInChildren<Rigidbody>();

        left_leg.vector = Vector3.down;
        right_leg.vector = Vector3.down;

        // The child joint comes first and the leg last, so IKBody measures toward the leg's own
        // position as the chain end.
        leftik = new Transform[] { left_leg.leg.GetChild(0), left_leg.leg };
        rightik = new Transform[] { right_leg.leg.GetChild(0), right_leg.leg };

        l_strot = new Quaternion[] { leftik[0].rotation, leftik[1].rotation };
        r_strot = new Quaternion[] { rightik[0].rotation, rightik[1].rotation };

    }

    /// <summary>
    /// Gives the mass-weighted average of all child bodies. Masses 1 at (0,0,0) and 3 at (4,0,0)
    /// give (3,0,0).
    /// </summary>
    Vector3 GetCenterOfMass()
    {
        Vector3 allval = new Vector3();
        float allweight = 0;
        activerigids.Modify(x =>
        {
            allweight += x.mass;
            allval += x.worldCenterOfMass * x.mass;
        });
        return allval / allweight;
    }

    void FixedUpdate()
    {
        Vector3 vel = rigid.velocity;
        if (Physics.Raycast(right_leg.touchpoint.position, right_leg.vector, out var hit, maxdistance, -16389))
        {
            // Only the vertical gap counts.
            float d = Mathf.Abs((hit.point - right_leg.touchpoint.position).y);
            // The spring term: with d 0.55 and 1.1 it is 1400*(1-0.5)=700.
            float ms = 1400 * (1 - d / heightdistance);
            // The damping term: shortening by 0.01 over a 0.02 step adds 200*0.5=100. lastlen
            // changes only on hits, so the first contact after a miss compares against the older
            // value.
            float hs = 200 * ((right_leg.lastlen - d) / Time.fixedDeltaTime);

            float sumofimp = ms + hs;

            right_leg.lastlen = d;
            right_leg.hitpoint = hit.point;
            IKBody.CalculatePoses(rightik, hit.point, pointer, r_strot);
            rigid.AddForceAtPosition(sumofimp * right_leg.forcevector, hit.point);

        }
        if (Physics.Raycast(left_leg.touchpoint.position, left_leg.vector, out hit, maxdistance, -16389))
        {
            float d = Mathf.Abs((hit.point - left_leg.touchpoint.position).y);
            float ms = 1400 * (1 - d / heightdistance);
            float hs = 200 * ((left_leg.lastlen - d) / Time.fixedDeltaTime);

            float sumofimp = ms + hs;

            left_leg.lastlen = d;
            left_leg.hitpoint = hit.point;
            IKBody.CalculatePoses(leftik, hit.point, pointer, l_strot);
            rigid.AddForceAtPosition(sumofimp * left_leg.forcevector, hit.point);
        }
    }
}
