/*
 * Pools 4000 instances of the "BounceyCube" prefab under one parent and drives them with forces.
 * SpawnObjects creates all of them and hides the parent; SetNCollidersActive switches them on 250
 * per call. Once spawning is started, the timed update scatters them a single time around a point
 * above the parent and shows it. After that, the force methods apply to each body a force
 * proportional to its local position: toward the parent's origin in UpdatePhysics2 and away from
 * it in AddForces. All state is static and shared by every caller.
 */
using UnityEngine;

public static class RigidBodySpawn
{
    const int NUMBER_OBJECTS2 = 4000;
    const int NUMBER_2_ACTIVATE = 250;
    /// <summary>
    /// Three parallel arrays indexed alike, so each slot's transform and Rigidbody are cached once
    /// instead of being looked up every frame.
    /// </summary>
    static readonly GameObject[] physPrefabs2 = new GameObject[NUMBER_OBJECTS2];
    static readonly Transform[] physTrans = new Transform[NUMBER_OBJECTS2];
    static readonly Rigidbody[] physRigidBodies = new Rigidbody[NUMBER_OBJECTS2];
    const float timeBetweenSpawns = 10.0f;
    const float attractionForce = 0.02f;
    static float timeSinceLastSpawn = 0.0f;

    /// <summary>
    /// Number of timed repositions still allowed; starting at 1, the scatter happens once.
    /// </summary>
    static int reposOnce = 1;
    static GameObject parent;

    static bool spawnEnabled = false;
    
    /// <summary>
    /// Next slot that SetNCollidersActive will switch.
    /// </summary>
    static int indexPosition = 0;

    public static void SpawnObjects(GameObject p)
    {
        parent = p;

        var original = Resources.Load<GameObject>("BounceyCube");

        for (var i = 0; i < NUMBER_OBJECTS2; ++i)
        {
            var newObj = Object.Instantiate(original);
            newObj.transform.parent= parent.transform;
            physPrefabs2[i] = newObj;
            physTrans[i] = newObj.transform;

            var rig = newObj.GetComponent<Rigidbody>();
            physRigidBodies[i] = rig;
        }

        // The parent is hidden so the new objects stay out of the scene until RepositionObjects
        // shows it.
        parent.SetActive(false);
    }

    public static void SetCollidersActive(bool flag)
    {
        for (var i = 0; i < NUMBER_OBJECTS2; ++i)
        {
            physPrefabs2[i].SetActive(flag);
        }
    }

    public static void SetNCollidersActive(bool flag)
    {
        for (var i = 0; i < NUMBER_2_ACTIVATE; ++i)
        {
            // Each batch stops at the end of the arrays; 4000 / 250 = 16 calls reach it.
            if (indexPosition < NUMBER_OBJECTS2)
            {
                physPrefabs2[indexPosition++].SetActive(flag);
            }
        }

        // After the last batch the index is left at 3999, the value FinishedActivation tests for;
        // any later call toggles slot 3999 again and leaves the index there.
        if(indexPosition == NUMBER_OBJECTS2)
            indexPosition--;
    }

    public static bool AllInstantiated()
    {
        return indexPosition == NUMBER_OBJECTS2;
    }

    public static bool FinishedActivation()
    {
        return indexPosition == (NUMBER_OBJECTS2-1);
    }

    public static bool IsRunning()
    {
        return spawnEnabled;
    }

    public static void StopSpawn()
    {
        spawnEnabled = false;
    }

    public static void SartSpawn()
    {
        spawnEnabled = true;
    }

    public static void RepositionObjects()
    {
        Vector3 cramped = new Vector3(0f,3.5f,0f);
        for (var i = 0; i < NUMBER_OBJECTS2; ++i)
        {
            // Each object lands in a random direction at a radius of 1 to 5 units around (0, 3.5,
            // 0) in the parent's space.
            physTrans[i].localPosition = Random.onUnitSphere * Random.Range(0.2f, 1.0f) *5f + cramped;
        }

        parent.SetActive(true);
    }

    public static void UpdatePhysics()
    {
        if (spawnEnabled)
        {
            // Accumulates the frame delta cached in Sim; once 10 seconds have built up, the single
            // reposition runs.
            timeSinceLastSpawn += Sim.timeDeltaCache;

            if (timeSinceLastSpawn >= timeBetweenSpawns)
            {
                // Post-decrement: the first check sees 1 and scatters; later checks see 0 or less,
                // so nothing more happens and the timer keeps growing.
                if (reposOnce-- > 0)
                {
                    timeSinceLastSpawn -= timeBetweenSpawns;
                    RepositionObjects();
                }
            }
        }
    }

    public static void UpdatePhysics2()
    {
        if (spawnEnabled)
        {
            for (var i = 0; i < NUMBER_OBJECTS2; ++i)
            {
                // The force points toward the parent's origin and grows with distance: a body 5
                // units out gets 0.1 per call.
                physRigidBodies[i].AddForce(-physTrans[i].localPosition * attractionForce);
            }
        }
    }


    /// <summary>
    /// The same timed scatter as UpdatePhysics, sharing its counter and timer, so whichever runs
    /// first uses the one scatter.
    /// </summary>
    public static void TimedRepositionObjects()
    {
        if (spawnEnabled)
        {
            timeSinceLastSpawn += Sim.timeDeltaCache;

            if (timeSinceLastSpawn >= timeBetweenSpawns)
            {
                if (reposOnce-- > 0)
                {
                    timeSinceLastSpawn -= timeBetweenSpawns;
                    RepositionObjects();
                }                    
            }
        }
    }

    public static void AddForces()
    {
        if (spawnEnabled)
        {
            for (var i = 0; i < NUMBER_OBJECTS2; ++i)
            {
                // Opposite sign to UpdatePhysics2: each body is pushed away from the origin.
                physRigidBodies[i].AddForce(physTrans[i].localPosition * attractionForce);   
            }
        }
    }
}
