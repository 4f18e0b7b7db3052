/*
 * Base dialog. Init stores data and a close callback, and subclasses call CloseDialog, which
 * invokes the callback if one was set.
 */
using System;
using UnityEngine;

public abstract class PlayerDialog : DataShowerDescr
{
    private Action onclose;
    protected object dat;
    public void Init(Action onclose, object data)
    {
        dat = data;
        this.onclose = onclose;
    }

    protected void CloseDialog()
    {
        if (onclose != null) onclose();
    }

    public abstract void LoadData(object data);
}
