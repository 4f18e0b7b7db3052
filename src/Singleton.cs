/*
 * Lazily finds and caches the first scene object of type T. A destroyed cached object compares
 * equal to null, which triggers a new search.
 */
using UnityEngine;

public static class Singleton<T> where T : UnityEngine.Object
{
    static T obj;
    public static T get
    {
        get 
        {
            if(obj == null)
                obj = GameObject.FindObjectOfType<T>();
            return obj;
        }
    }
    
}
