/*
 * Plays an AnimationClip on an item by sampling it frame by frame inside a SingleCoroutine,
 * keeping the item marked busy while it runs.
 */
using UnityEngine;
using System.Collections;
using System;

public class LegacyItemAnimer {
    SingleCoroutine animcorut;
    Item target;

    public LegacyItemAnimer(Item target) {
        this.target = target;
        animcorut = new SingleCoroutine(target);
    }

    public bool isPlaying => animcorut.started;

    IEnumerator customanim(AnimationClip clipper, Action endact, Func<bool> interrupt_condit, float waittime) {
        float timer = 0f;
        float dur = clipper.length;
        var t2 = false;
        while (timer < dur) {
            timer += Time.deltaTime;
            // Until waittime passes, the interrupter is polled each frame and can cancel the
            // animation; after that, endact runs once.
            if (timer < waittime) {
                if (interrupt_condit()) {
                    animcorut.EndCoroutine();
                    yield break;
                }
            }

            if (timer > waittime && !t2) {
                endact();
                t2 = true;
            }

            clipper.SampleAnimation(target.gameObject, timer);
            yield return null;
        }
        animcorut.EndCoroutine();
    }

    public void Animate(float waittime, AnimationClip clip, Action endact, Func<bool> interrupter, Action onend = null) {
        target.ResetPosition();
        target.Busy(ItemBusy.Animate);
        // The completion callback frees the item and resets its position before onend.
        animcorut.StartCoroutine(customanim(clip, endact, interrupter, waittime), () => {
            target.Free(ItemBusy.Animate);
            target.ResetPosition();
            onend?.Invoke();
        });
    }
}
