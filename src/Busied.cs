/*
 * Tracks busy items in a list; busy holds while any remain, and each Busy or Free call hands the
 * current list to registered listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Busied
{
    List<ItemBusy> busyids = new();
    public bool busy { get => busyids.Count > 0; }
    Action<List<ItemBusy>> OnBusy, OnFree;
    public void RegisterOnBusy(Action<List<ItemBusy>> act)
    {
        // Removing first keeps a repeated registration from adding the handler twice.
        OnBusy -= act;
        OnBusy += act;
    }
    public void RegisterOnFree(Action<List<ItemBusy>> act)
    {
        OnFree -= act;
        OnFree += act;
    }
    public bool IsBusy(params ItemBusy[] busies)
    {
        bool found = false;
        busies.Modify(x => found |= busyids.Contains(x));
        return found;
    }
    public bool IsBusyInverse(params ItemBusy[] busies)
    {
        int count = busyids.Count;
        busies.Modify(x => count -= busyids.Contains(x) ? 1 : 0);
        return count > 0;
    }
    public void Busy(ItemBusy id)
    {
        // Removing first keeps each id once and moves a repeated id to the end.
        busyids.Remove(id);
        busyids.Add(id);
        OnBusy?.Invoke(busyids);
    }
    public void Free(ItemBusy id)
    {
        busyids.Remove(id);
        OnFree?.Invoke(busyids);
    }
}
