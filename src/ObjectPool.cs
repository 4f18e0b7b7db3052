using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Objects waiting, switched off, to be used again; PedestrManager takes pedestrians back out.
/// </summary>
public static class ObjectPool
{
    private static Queue<GameObject> pool = new Queue<GameObject>();

    public static void Return(GameObject obj)
    {
        obj.SetActive(false);
        pool.Enqueue(obj);
    }

    /// <summary>
    /// The object stays switched off; null when the pool is empty. Objects destroyed while pooled
    /// are dropped.
    /// </summary>
    public static GameObject Take()
    {
        while (pool.Count > 0)
        {
            var obj = pool.Dequeue();
            if (obj != null) return obj;
        }
        return null;
    }
}
