/*
 * Moves a body through its Rigidbody, uses a downward ray for ground checks and toggles the
 * CapsuleCollider between solid and trigger.
 */
using UnityEngine;

public class RigidController : MonoBehaviour
{
    public float height;
    public float radius;
    public Vector3 center;

    public Collider collider_ { get => coll; }

    Rigidbody rigid;
    CapsuleCollider coll;

    void Awake()
    {
        rigid = GetComponent<Rigidbody>();
        coll = GetComponent<CapsuleCollider>();
        rigid.velocity = -Vector3.up * 30000;
    }

    public bool isGrounded
    {
        get
        {
            // The ray runs from position plus center, with a length of half the height plus 0.12;
            // a height of 2 gives 1.12.
            bool gr = Physics.Raycast(new Ray(transform.position + center, Vector3.down), out RaycastHit hit, 0.5f * height + 0.12f);
            return gr;
        }
    }

    public void Enable()
    {
        coll.isTrigger = false;
    }
    public void Disable()
    {
        coll.isTrigger = true;
    }

    public void Move(Vector3 direction)
    {
        // Replaces the velocity rather than adding to it. A unit direction with mass 2 gives a
        // speed of 20.
        rigid.velocity = direction * rigid.mass * 10;
    }

}
