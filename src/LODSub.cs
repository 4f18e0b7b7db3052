/*
 * Groups GameObjects and component arrays that are shown or hidden together. While enabled, it
 * registers itself with the ObjectLOD singleton. Activate and Deactivate stop any running
 * transition and start a coroutine that switches the registered items in batches of 15 per frame.
 * Components are toggled by setting their public enabled property through reflection, so each one
 * needs such a property. New registrations take the current target state immediately.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public class LODSub : MonoBehaviour
{
    /// <summary>
    /// The target state; it changes as soon as a transition starts, not when it ends.
    /// </summary>
    private bool actived = true;
    public float Distance = 15;
    private List<Component[]> objs = new List<Component[]>();
    private List<GameObject> gmObjs = new List<GameObject>();
    private Coroutine corut;
    bool started = false;
    /// <summary>
    /// Number of entries switched per frame in each batch loop.
    /// </summary>
    private const int iterations = 15;

    public void Register(Component[] t)
    {
        // Removing first means the same array, compared by reference, is held once.
        objs.Remove(t);
        objs.Add(t);
        for (int i = 0; i < t.Length; i++)
        {
            t[i].GetType().GetProperty("enabled").SetValue(t[i], actived);
        }
    }

    private void RestartIfNeed()
    {
        if (started)
        {
            if (actived)
            {
                actived = false;
                Activate();
            }
            else
            {
                actived = true;
                Deactivate();
            }
        }
    }

    public void Register(GameObject obj)
    {
        gmObjs.Remove(obj);
        gmObjs.Add(obj);
        obj.SetActive(actived);
    }

    public void UnRegister(GameObject obj, bool destroy)
    {
        gmObjs.Remove(obj);
        // With destroy set, the object's active state is left as it is.
        if (!destroy)
            obj.SetActive(true);
    }

    public void UnRegister(Component[] t, bool destroy)
    {
        objs.Remove(t);
        // Unless destroy is set, components are turned back on before release.
        if (!destroy)
        {
            for (int i = 0; i < t.Length; i++)
            {
                t[i].GetType().GetProperty("enabled").SetValue(t[i], true);
            }
        }
    }

    IEnumerator ShowHideAll(bool show)
    {
        started = true;
        // Only whole batches are handled here; 40 objects give 2 batches of 15 over two frames,
        // and the last 10 go in the tail loop below. With fewer than 15 entries, everything is
        // handled in the tail.
        int gmIters = gmObjs.Count / iterations;
        for (int i = 0; i < gmIters; i++)
        {
            for (int j = 0; j < iterations; j++)
            {
                gmObjs[i * iterations + j].SetActive(show);
            }
            yield return null;
        }

        // Component arrays go after all whole GameObject batches, again 15 arrays per frame.
        int iters = objs.Count / iterations;
        for (int i = 0; i < iters; i++)
        {
            for (int j = 0; j < iterations; j++)
            {
                var comp = objs[i * iterations + j];
                for (int k = 0; k < comp.Length; k++)
                {
                    comp[k].GetType().GetProperty("enabled").SetValue(comp[k], show);
                }
            }
            yield return null;
        }
        // Leftover GameObjects are switched in a single frame, then one more frame passes before
        // the leftover components.
        for (int i = gmIters * iterations; i < gmObjs.Count; i++)
        {
            gmObjs[i].SetActive(show);
        }
        yield return null;
        for (int i = iters * iterations; i < objs.Count; i++)
        {
            var comp = objs[i];
            for (int k = 0; k < comp.Length; k++)
            {
                comp[k].GetType().GetProperty("enabled").SetValue(comp[k], show);
            }
        }
        // Clearing the handle tells Activate and Deactivate that no transition is running.
        started = false;
        corut = null;
    }

    private void OnEnable()
    {
        Sing<ObjectLOD>.get.RegisterSelf(this);
    }

    private void OnDisable()
    {
        // The singleton can be gone during teardown, so unregistering is skipped then.
        if (Sing<ObjectLOD>.get != null)
            Sing<ObjectLOD>.get.UnRegisterSelf(this);
    }

    /// <summary>
    /// Show lods element
    /// </summary>
    public void Activate()
    {
        // A no-op when already active. Otherwise any running transition is stopped first, so only
        // one coroutine switches the items at a time.
        if (actived) return;
        if (corut != null)
        {
            StopCoroutine(corut);
            started = false;
            corut = null;
        }
        corut = StartCoroutine(ShowHideAll(true));
        actived = true;
    }

    /// <summary>
    /// Hide lods element
    /// </summary>
    public void Deactivate()
    {
        // Mirror of Activate: it stops any running transition and hides the items in batches.
        if (!actived) return;
        if (corut != null)
        {
            StopCoroutine(corut);
            started = false;
            corut = null;
        }
        corut = StartCoroutine(ShowHideAll(false));
        actived = false;
    }

}
