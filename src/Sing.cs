/*
 * Caches the first scene object of type T found by FindObjectOfType. It searches again whenever
 * the cached object is null or destroyed.
 */
using System;
using UnityEngine;


public static class Sing<T> where T: UnityEngine.Object
{
    private static T obj;
    public static T get{
        get{
            if (obj == null) obj = UnityEngine.Object.FindObjectOfType<T>();
            return obj;
        }
    }
}
