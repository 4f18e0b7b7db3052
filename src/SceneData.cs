/*
 * Passes one value per integer code between scenes, and each value can be read only once.
 */
using System.Collections.Generic;
using UnityEngine;

public static class SceneData
{
    static Dictionary<int,object> handleToData=new Dictionary<int,object>();

    public static void SetTransferData(int code, object data)
    {
        // The Remove first lets a repeated code replace the old value instead of throwing.
        handleToData.Remove(code);
        handleToData.Add(code, data);
    }
    public static T GetTransferData<T>(int code)
    where T : struct
    {
        if (handleToData.ContainsKey(code))
        {
            object data = handleToData[code];
            handleToData.Remove(code);
            // The entry is removed before return, so a second read yields default. A stored value
            // of another type throws on unboxing.
            return (T)data;
        }
        return default;
    }
}
