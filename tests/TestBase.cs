using System;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts from an empty engine: no objects, time 0, no input, no scenes.
public abstract class TestBase : IDisposable
{
    protected TestBase() => EngineLoop.Reset();

    public virtual void Dispose() => EngineLoop.Reset();

    protected static T Add<T>(string name = null, Transform parent = null) where T : Component
    {
        var go = new GameObject(name ?? typeof(T).Name);
        if (parent != null) go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }
}
