using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Resources.Load that keeps what it loaded per path; a missing or destroyed asset is looked up
/// again on the next call.
/// </summary>
public static class Res<T> where T : Object
{
    static Dictionary<string, T> loaded = new Dictionary<string, T>();

    public static T Load(string path)
    {
        if (!loaded.TryGetValue(path, out T res) || res == null)
            loaded[path] = res = Resources.Load<T>(path);
        return res;
    }
}
