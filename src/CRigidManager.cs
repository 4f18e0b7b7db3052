using System.Collections.Generic;
using UnityEngine;

public class CRigidManager : MonoBehaviour
{
    private HashSet<CRigid> wakers = new HashSet<CRigid>();

    private List<CRigid> deletables = new List<CRigid>();

    private void FixedUpdate()
    {
        this.deletables.Clear();
        foreach (CRigid cRigid in this.wakers)
        {
            RaycastHit raycastHit;
            // The sweep length is the distance travelled in one fixed step.
            if (cRigid.rb.SweepTest(cRigid.velocity.normalized, out raycastHit, cRigid.velocity.magnitude * Time.fixedDeltaTime))
            {
                // On a hit the body is moved to the contact and stops; it is then given back to
                // Unity physics.
                cRigid.rb.transform.position += cRigid.velocity.normalized * raycastHit.distance;
                cRigid.velocity = default(Vector3);
                this.deletables.Add(cRigid);
            }
            else
            {
                cRigid.velocity += Physics.gravity * Time.fixedDeltaTime;
                cRigid.rb.transform.position += cRigid.velocity * Time.fixedDeltaTime;
            }
        }
        // Removal happens after the loop because a HashSet cannot change while it is being
        // iterated.
        Utils.Modify<CRigid>(this.deletables, delegate(CRigid x)
        {
            x.Destroy();
        });
    }

    public void Register(CRigid rigid)
    {
        this.wakers.Add(rigid);
    }

    public void UnRegister(CRigid rigid)
    {
        this.wakers.Remove(rigid);
    }
}
