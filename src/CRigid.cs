/*
 * Hands a rigidbody's motion over to CRigidManager by turning off Unity physics when it registers,
 * and gives the body back to physics when Destroy is called.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CRigid : MonoBehaviour
{
    private CRigidManager manager;

    private static List<Collider> cache1 = new List<Collider>();

    public Vector3 velocity;

    public Rigidbody rb { get; private set; }

    public Collider[] clds { get; private set; }

    private void Awake()
    {
        this.manager = Sing<CRigidManager>.get;
        this.rb = base.GetComponent<Rigidbody>();
        this.clds = base.GetComponentsInChildren<Collider>();
        // Keeps only colliders driven by this body, not those under a nested rigidbody; the shared
        // static list is copied out with ToArray before any other instance reuses it.
        CRigid.cache1.Clear();
        Utils.Modify<Collider>(this.clds, delegate(Collider x)
        {
            if (x.attachedRigidbody == this.rb)
            {
                CRigid.cache1.Add(x);
            }
        });
        this.clds = CRigid.cache1.ToArray();
        this.manager.Register(this);
        this.rb.useGravity = false;
        this.rb.isKinematic = true;
        this.rb.detectCollisions = false;
    }

    public void Destroy()
    {
        this.rb.useGravity = true;
        this.rb.isKinematic = false;
        this.rb.detectCollisions = true;
        this.manager.UnRegister(this);
        // Only this component is removed; the GameObject stays.
        UnityEngine.Object.Destroy(this);
    }
}
