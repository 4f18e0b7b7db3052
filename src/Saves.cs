/*
 * Builds the photo file path under the application's data folder.
 */
using Newtonsoft.Json;
using UnityEngine;

public static class Saves
{
    public static string photoPath => GetCurrentSavepth() + "/photo.img";

    public static string GetCurrentSavepth()
    {
        return Application.dataPath;
    }
}
