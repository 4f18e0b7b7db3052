/*
 * Moves the player into a car salon through an open door. Each physics step checks, in order, that
 * the door is open and the player's body centre lies within radius of the offset centre. It then
 * checks that the player walks along enterVector at speed 0.1 or more before calling
 * CarInner.Enter.
 */
using UnityEngine;

public class CarEntrance : MonoBehaviour
{
    public Transform exitPoint;
    public Vector3 enterVector; 

    public CarSalon salon;
    public Door door;
    public Collider coll;

    public float radius;
    public Vector3 center;

    private Player pl;
    private CarInner inner;

    /// <summary>
    /// The entrance position raised to the salon's seated height addHeight in salon local space,
    /// keeping x and z.
    /// </summary>
    public Vector3 rearpos
    {
        get
        {
            Vector3 lpos = salon.transform.InverseTransformPoint(transform.position);
            lpos = new Vector3(lpos.x, salon.addHeight, lpos.z);
            return salon.transform.TransformPoint(lpos);
        }
    }

    private void Start()
    {
        coll = GetComponent<Collider>();
        pl = Sing<Player>.get;
        Utils.LateStart(1, () => inner = pl.GetComponent<CarInner>());
    }

    public bool closed => door.actuallyClosed;

    private void FixedUpdate()
    {
        if (closed)
            return;
        if ((pl.transform.position + Vector3.up * (pl.controller.height / 2f) - (transform.position + center)).magnitude > radius)
            return;
        if (Vector3.Dot(inner.target.wDirection.normalized, transform.TransformVector(enterVector).normalized)<0f || inner.target.wDirection.magnitude<0.1f)
            return;

        inner.Enter(salon, this);
    }
}
