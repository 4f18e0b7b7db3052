/*
 * Holds the demo's scene setup and per-frame vehicle handling in static state. InitTransport must
 * run before the simulation is created, so that playerVehiclesGroup is found. InitDemoElements
 * then adds the jalopy vehicle, spawns physics bodies in the tagged building, turns gravity on and
 * registers four localities in localAreas. UpdateCurrentVehicle runs every frame: it feeds input
 * to the jalopy while it is the current vehicle and turns a vehicle-change request into a sim
 * state change.
 */
using UnityEngine;

public static class DemoElements
{
    private static Viewpointf vp1;
    private static Viewpointf vp2;
    private static Locality loc1;
    private static Locality loc2;
    private static Viewpointf rVp2;
    private static Locality rLoc1;
    private static Locality rLoc2;

    private static GameObject PlaceAboveBlackSphere;

    private static GameObject physicsBuilding;

    public static void InitDemoElements()
    {
        jj = new JauntyJaloppy(OC.Vehicles.GetVehiclesGroup(), false);
        OC.Vehicles.AddVehicle(jj.GetVehicle());
        // Must be found before the absolute viewpoints are built, because loc2 is parented to it.
        physicsBuilding = GameObject.FindGameObjectWithTag("PhysicsBuilding");
        RigidBodySpawn.SpawnObjects(physicsBuilding);
        RigidBodySpawn.SartSpawn();
        OC.Phys.SetGrav(true);
        // Localities are added in order loc1, loc2, rLoc1, rLoc2, so they sit at indices 0 to 3 in
        // localAreas.
        InitiExampleAbsoluteViewpoints();
        InitExampleRelativeLocations();
    }

    public static void InitiExampleAbsoluteViewpoints()
    {
        vp1 = new Viewpointf("vp1",


                            new Vector3(0, 0, 0),
                            new Vector3(0, 0, 0));
        vp2 = new Viewpointf("vp2",
                            new Vector3(0, 6f, 50),
                            new Vector3(0, 180, 0));
        
        loc1 = new Locality(vp1, null, new Vector3(0, 0, 0));
        // The viewpoint location (0, 6, 50) becomes the new marker's local position inside the
        // physics building.
        loc2 = new Locality(vp2, physicsBuilding, new Vector3(0, 0.5f, 0));
        localAreas.AddLocale(loc1);
        localAreas.AddLocale(loc2);
    }
    public static void InitExampleRelativeLocations()
    {
        PlaceAboveBlackSphere = GameObject.FindGameObjectWithTag("AboveBlackSphere");
        // Uses the tagged object's own transform; the viewpoint sits at its local position plus
        // (0, 0.5, 0). A missing tag gives null here and the constructor then throws.
        rLoc1 = new Locality("rVp1", PlaceAboveBlackSphere, new Vector3(0,0.5f,0),new Vector3(0, 180, 0));
        rVp2 = new Viewpointf("rVp2", new Vector3(10, 1, -15), new Vector3(0, 0, 0));
        rLoc2 = new Locality(rVp2, null, new Vector3(0, 0, 0));
        localAreas.AddLocale(rLoc1);
        localAreas.AddLocale(rLoc2);
    }

    
    /// <summary>
    /// A single shared list of places that the player can be moved between.
    /// </summary>
    public static Locations localAreas = new Locations();

    public static void InitTransport()
    {
        playerVehiclesGroup = GameObject.FindGameObjectWithTag("PlayerVehichleGroup");

        // Only logs; later steps that use the group still receive null.
        if (playerVehiclesGroup == null)
        {
            Debug.Log("We have a big Problem: no player vehichle/avatar! ");
        }
    }

    public static GameObject playerVehiclesGroup;
    private static JauntyJaloppy jj;

    /// <summary>
    /// Needs InitDemoElements to have run first, since jj is dereferenced on every call.
    /// </summary>
    public static void UpdateCurrentVehicle()
    { 
        if (OC.Vehicles.currentVehicle.GetMyVehicleMake() == jj.GetVehicleMake())
        {
            // Steering combines keyboard and pointer horizontal deltas, so either device can turn
            // the jalopy; deltaZ is passed as the second input.
            jj.UpdateVehicle((IO.KBInput.deltaX + PointerInput.horizontalDelta), IO.KBInput.deltaZ);
        }

        if (IO.KBInput.vehicleChange)
        {
            // The flag is cleared first, so one request triggers one change even though this runs
            // every frame.
            IO.KBInput.vehicleChange = false;

            if (OC.Vehicles.currentVehicle.GetMyVehicleMake() == jj.GetVehicleMake())
            {
                CFO.CFOPlayerMovef.ReverseShift(new Vector3(0,-1,0));
                CFO.CFOPlayerViewf.Change3PZPos(jj.Get3PPos());
                SimState.state = 20;
   
            }

            else
            {
               SimState.state = 10;

            }

        }
    }
}
