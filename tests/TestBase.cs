using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine: no objects, time 0, no input, no scenes.
public abstract class TestBase : IDisposable
{
    protected TestBase() => Clear();

    public virtual void Dispose() => Clear();

    // Steam is not running unless the test marks it (GameScene.Build does). The game's static state
    // (the blur, the club list, the cursor's holders, the drawn Ibay pictures) starts anew too.
    static void Clear()
    {
        EngineLoop.Reset();
        Steamworks.SteamAPI.SetRunning(false, null);
        GaussianBlur.SetIntensity(0, 0);
        MyClub.ClearAll();
        CursorData.ClearAll();
        typeof(GlobalLoader).GetField("ibayItemsInitialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, false);
    }

    // Scene data a test sets or reads as the scene would hold it, private fields included.
    internal static void Set(object target, string field, object value) => Field(target, field).SetValue(target, value);
    internal static object Get(object target, string field) => Field(target, field).GetValue(target);
    internal static System.Reflection.FieldInfo Field(object target, string field) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public);

    protected static T Add<T>(string name = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}

// Scene pieces the tests build as a scene would hold them.
public static class Scenery
{
    // A unit cube mesh scaled by size, with a MeshFilter and a MeshRenderer.
    public static MeshRenderer Box(string name, Vector3 size, Vector3 position)
    {
        var go = new GameObject(name);
        var mesh = new Mesh();
        var v = new Vector3[8];
        for (int i = 0; i < 8; i++)
            v[i] = Vector3.Scale(size, new Vector3((i & 1) - 0.5f, ((i >> 1) & 1) - 0.5f, ((i >> 2) & 1) - 0.5f));
        mesh.vertices = v;
        mesh.RecalculateBounds();
        go.AddComponent<MeshFilter>().sharedMesh = mesh;
        go.transform.position = position;
        return go.AddComponent<MeshRenderer>();
    }
}
