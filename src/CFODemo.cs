/*
 * Unity entry point for the demo: Start sets up the vehicle group, the simulation and the demo
 * scene in that order, then starts physics. Each frame Update steps the sim state machine before
 * handling vehicle input.
 */
using System.Collections;
using UnityEngine;

public class CFODemo : MonoBehaviour
{
    /// <summary>
    /// Cached so the coroutine allocates no new wait object.
    /// </summary>
    private static readonly WaitForSeconds Delay1s = new(1f);
    
    public void Start()
    {
        DemoElements.InitTransport();
        Sim.InitSim(DemoElements.playerVehiclesGroup);
        DemoElements.InitDemoElements();
        StartCoroutine(StartPhysics());
    }

    public void Update()
    {
        Sim.StateMachine();
        DemoElements.UpdateCurrentVehicle();
    }

    /// <summary>
    /// The repositioning and forces run on the StartCoroutine call itself; the one-second wait only
    /// comes after them.
    /// </summary>
    private static IEnumerator StartPhysics()
    {
                RigidBodySpawn.RepositionObjects();
                RigidBodySpawn.AddForces();
        
                yield return Delay1s;
    }
}
