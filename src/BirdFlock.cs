/*
 * Moves a flock forward at a constant speed and removes it once it has lived more than 80 seconds
 * and checkren is off-screen.
 */
using System;
using UnityEngine;

public class BirdFlock : MonoBehaviour
{
    public const float deadtime = 80f;

    public Renderer checkren;

    private void Start()
    {
        Animator[] componentsInChildren = base.GetComponentsInChildren<Animator>();
        Utils.Modify<Animator>(componentsInChildren, delegate(Animator x)
        {
            // A random offset for each animator keeps the birds from flapping in step.
            x.SetFloat("offset", UnityEngine.Random.Range(0f, 0.5f));
        });
    }

    private void FixedUpdate()
    {
        base.transform.position += base.transform.forward * speed * Time.fixedDeltaTime;
        dtimer += Time.fixedDeltaTime;
        if (dtimer > 80f && !checkren.isVisible)
        {
            dtimer = 0f;
            UnityEngine.Object.Destroy(base.gameObject);
        }
    }

    private float dtimer = 0f;

    public float speed = 1f;
}
