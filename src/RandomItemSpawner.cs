/*
 * Spawns configured items at random pivots and removes them after their lifetime while they stay
 * inside zones given by the child transforms. Start reads each child's local position and scale as
 * a box. Once two seconds have passed, FixedUpdate scans one box per physics step and adopts
 * matching loose items into instancedItems. Every five seconds it ages tracked items, drops those
 * destroyed, parented or outside every box, destroys expired ones, and spawns any prefab whose
 * timer passed its spawn time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RandomItemSpawner : MonoBehaviour
{
    [Serializable]
    public class RandomItem : ISerializationCallbackReceiver
    {
        public Item itm;
        public Vector2 defWearTearRange;
        public Vector2 rareWearTearRange;
        public float spawnTime;
        public float lifeTime;
        public Transform[] spawnPivot;
        /// <summary>
        /// Holds the serialized spawn time as the base for each re-roll, so randomized intervals
        /// don't compound on each other.
        /// </summary>
        float spw;
        public void OnAfterDeserialize()
        {
            spw = spawnTime;
        }

        public void OnBeforeSerialize()
        {
           
        }

        public void RandomizeSpawnTime()
        {
            // The new interval is 90 to 130% of the base, truncated to whole seconds; a base of 10
            // gives a value from 9 to 13.
            spawnTime = (int)(UnityEngine.Random.Range(0.9f, 1.3f) * spw);
        }
    }

    [SerializeField]RandomItem[] itemPrefs;

    float[] passedTime;
    /// <summary>
    /// Each entry pairs the item's config with the live object and its accumulated age in seconds.
    /// </summary>
    List<(RandomItem, (GameObject, float))> instancedItems = new List<(RandomItem, (GameObject, float))>();

    Vector3[] size;
    Vector3[] centers;
    Bounds[] allBounds;

    Bounds GetBounds(int index)
    {
        // The box is rebuilt from local data each time so its position follows the spawner; the
        // child's local scale is used as the world size unchanged.
        return new Bounds(transform.TransformPoint(centers[index]), size[index]);
    }

    void UpdateAllBounds()
    {
        for (int i = 0; i < allBounds.Length; i++)
        {
            allBounds[i] = GetBounds(i);
        }
    }

    bool Contains(Vector3 pos)
    {
        for (int i = 0; i < allBounds.Length; i++)
        {
            if (allBounds[i].Contains(pos))
                return true;
        }
        return false;
    }

    void Start()
    {
        size = new Vector3[transform.childCount];
        centers = new Vector3[transform.childCount];
        Utils.Edit(transform, (x, y) => { size[y] = x.localScale; centers[y] = x.localPosition; });
        allBounds = new Bounds[size.Length];
        passedTime = new float[itemPrefs.Length];
    }

    /// <summary>
    /// Each box scan sees at most 10 overlapping colliders.
    /// </summary>
    Collider[] collds = new Collider[10];
    RandomItem BelongsToRandomItem(Item itm)
    {
        for(int i = 0; i < itemPrefs.Length; i++)
        {
            if (itemPrefs[i].itm.getId == itm.getId)
                return itemPrefs[i];
        }
        return null;
    }

    float checkTimer = 0f;
    float collidTimer = 0f;
    int index = 0;
    void FixedUpdate()
    {
        checkTimer += Time.fixedDeltaTime;
        collidTimer += Time.fixedDeltaTime;

        if (collidTimer > 2f)
        {
            var count = 0;
            // One box per step: after the last child the index wraps to zero and the two-second
            // wait starts again.
            if((count = Physics.OverlapBoxNonAlloc(transform.TransformPoint(centers[index]), size[index], collds)) > 0)
            {
                Item itm; RandomItem rand;
                for(int i = 0; i < count; i++)
                {
                    itm = collds[i].GetComponent<Item>();
                    if (itm == null)
                        continue;
                    rand = BelongsToRandomItem(itm);
                    if(rand != null)
                    {
                        instancedItems.Add((rand, (itm.gameObject, 0)));
                    }
                }
            }
            index++;
            if (index >= size.Length)
            {
                index = 0;
                collidTimer = 0;
            }
        }

        if (checkTimer > 5)
        {
            UpdateAllBounds();
            for(int i = 0; i < instancedItems.Count; i++)
            {
                var tp = instancedItems[i];
                // Entries whose object was destroyed, got a parent or left every box stop being
                // tracked, without being destroyed.
                if (tp.Item2.Item1 == null || tp.Item2.Item1.transform.parent != null || !Contains(tp.Item2.Item1.transform.position))
                {
                    instancedItems.RemoveAt(i);
                    i--;
                    continue;
                }

                // The tuple is a copy, so the updated age has to be written back into the list.
                tp.Item2.Item2 += checkTimer;
                instancedItems[i] = tp;

                if (tp.Item2.Item2 >= tp.Item1.lifeTime)
                {
                    Destroy(instancedItems[i].Item2.Item1);
                    instancedItems.RemoveAt(i);
                    i--;
                }
            }

            float r = 0;
            float wear = 0;
            for (int i = 0; i < itemPrefs.Length; i++)
            {
                var tl = itemPrefs[i];
                passedTime[i] += checkTimer;
                if (passedTime[i] > tl.spawnTime)
                {
                    passedTime[i] = 0;
                    tl.RandomizeSpawnTime();
                    var spawned = Instantiate(tl.itm.gameObject, Utils.random(tl.spawnPivot).position, UnityEngine.Quaternion.identity);
                    TechnicItem tecn = spawned.GetComponent<TechnicItem>();
                    if (tecn != null)
                    {
                        r = UnityEngine.Random.Range(0f, 1f);
                        wear = UnityEngine.Random.Range(tl.defWearTearRange.x, tl.defWearTearRange.y);
                        // About 20% of spawns (r above 0.8) draw wear from the rare range instead
                        // of the default one.
                        if (r > 0.8f)
                        {
                            wear = UnityEngine.Random.Range(tl.rareWearTearRange.x, tl.rareWearTearRange.y);
                        }
                        tecn.SetWearTearExtern(wear);
                    }
                    instancedItems.Add((tl, (spawned, 0)));
                }
            }

            // Timers grow by the whole elapsed check interval, so ages and spawn timers advance in
            // steps of roughly five seconds.
            checkTimer = 0;
        }
    }
}
