/*
 * Tests how game scripts meet the engine's rules: AutoDestroy removing its object on time,
 * Instantiate copying fields and inactive state, SingleCoroutine swapping and resetting its
 * routine, and SceneData slots read once. Each test advances time with EngineLoop.Run or Step.
 */
using UnityEngine;
using Xunit;

// The stand-in's lifecycle, coroutine, Instantiate and destroy rules as game scripts meet them.
public class EngineRulesTests : TestBase
{
    [Fact]
    public void AutoDestroyRemovesItsObjectAfterItsTime()
    {
        var ad = Add<AutoDestroy>();
        ad.time = 1;
        var go = ad.gameObject;
        // 0.9 s is under the 1 s time, so the object survives; another 0.2 s makes 1.1 s.
        EngineLoop.Run(0.9f);
        Assert.True(go != null);
        EngineLoop.Run(0.2f);
        // Engine-style equality treats a destroyed object as null.
        Assert.True(go == null);
        Assert.Empty(Object.FindObjectsOfType<AutoDestroy>());
    }

    [Fact]
    public void InstantiateCopiesSerializedFieldsAndStartsTheClone()
    {
        var ad = Add<AutoDestroy>();
        ad.time = 0.5f;
        ad.gameObject.SetActive(false);
        var clone = Object.Instantiate(ad);
        Assert.Equal(0.5f, clone.time);
        Assert.False(clone.gameObject.activeSelf);
        // The clone's timer only begins once it is active; 0.6 s passes its 0.5 s while the
        // inactive original stays.
        clone.gameObject.SetActive(true);
        EngineLoop.Run(0.6f);
        Assert.True(clone == null);
        Assert.True(ad != null);
    }

    [Fact]
    public void SingleCoroutineStopsThePreviousRoutineAndRunsItsEndAction()
    {
        var owner = Add<AutoDestroy>();
        owner.time = 100;
        var single = new SingleCoroutine(owner);
        int ticks = 0, ended = 0;
        System.Collections.IEnumerator Count() { while (true) { ticks++; yield return null; } }
        single.StartCoroutine(Count(), () => ended++);
        EngineLoop.Run(0.1f);
        int before = ticks;
        Assert.True(single.started);
        single.StartCoroutine(Count());
        Assert.Equal(1, ended);
        EngineLoop.Step();
        // The new routine ticks once when started and once in the step.
        Assert.Equal(before + 2, ticks);
        single.Reset();
        EngineLoop.Run(0.1f);
        Assert.Equal(before + 2, ticks);
        Assert.False(single.started);
    }

    [Fact]
    public void SceneDataHandsEachSlotOverOnce()
    {
        SceneData.SetTransferData(7, 3);
        SceneData.SetTransferData(7, 5);
        Assert.Equal(5, SceneData.GetTransferData<int>(7));
        // Reading empties the slot, so the second read gives int's default 0.
        Assert.Equal(0, SceneData.GetTransferData<int>(7));
        SceneData.SetTransferData(8, 1.5f);
        // A float stored in a slot is not converted to int.
        Assert.Throws<System.InvalidCastException>(() => SceneData.GetTransferData<int>(8));
    }
}
