/*
 * Runs one animation coroutine at a time for a player, marking the player busy with
 * ItemBusy.Animate and any extra tags until it finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CustomAnimator
{
    public SingleCoroutine coruter;

    private Player pl;

    public CustomAnimator(MonoBehaviour beh, Player pl)
    {
        this.pl = pl;
        this.coruter = new SingleCoroutine(beh);
    }

    public bool isPlaying
    {
        get
        {
            return this.coruter.started;
        }
    }

    public void Animate(System.Collections.IEnumerator action, Action onend, params ItemBusy[] busytag)
    {
        // A call made while an animation is playing is ignored, and its busy tags are not applied.
        if (this.isPlaying)
        {
            return;
        }
        this.pl.busier.Busy(ItemBusy.Animate);
        Utils.Modify<ItemBusy>(busytag, delegate(ItemBusy x)
        {
            this.pl.busier.Busy(x);
        });
        this.coruter.StartCoroutine(action, delegate
        {
            if (onend != null)
            {
                // onend runs before the busy tags are freed.
                onend();
            }
            this.pl.busier.Free(ItemBusy.Animate);
            Utils.Modify<ItemBusy>(busytag, delegate(ItemBusy x)
            {
                this.pl.busier.Free(x);
            });
        });
    }
}
