/*
 * Runs at most one coroutine at a time on a given MonoBehaviour, stopping the previous one
 * whenever a new one starts. An optional action runs once when the current coroutine is ended or
 * replaced.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;
using System;

public class SingleCoroutine
{
    Coroutine corut;
    MonoBehaviour beh;
    Action endact;

    public SingleCoroutine(MonoBehaviour beh)
    {
        this.beh = beh;
    }

    /// <summary>
    /// corut is cleared only by EndCoroutine, so this stays true after a coroutine finishes unless
    /// EndCoroutine is called.
    /// </summary>
    public bool started
    {
        get
        {
            return corut != null;
        }
    }

    public void StartCoroutine(IEnumerator cor)
    {
        Reset();
        corut = beh.StartCoroutine(cor);
    }
    public void StartCoroutine(IEnumerator cor, Action resetAct)
    {
        Reset();
        corut = beh.StartCoroutine(cor);
        // The action is set after Reset, so Reset fires the previous coroutine's action and not
        // this one.
        endact = resetAct;
    }

    public void EndCoroutine()
    {
        corut = null;
        if (endact != null)
        {
            endact();
            endact = null;
        }
    }

    public void Reset()
    {
        if (corut != null)
            beh.StopCoroutine(corut);
        EndCoroutine();
    }
}
