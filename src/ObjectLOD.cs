using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Keeps the list of LODSub groups and shows each one while the player is within its Distance.
/// Items join the group nearest to them.
/// </summary>
public class ObjectLOD : MonoBehaviour
{
    private List<LODSub> subs = new List<LODSub>();

    public void RegisterSelf(LODSub sub)
    {
        subs.Remove(sub);
        subs.Add(sub);
    }

    public void UnRegisterSelf(LODSub sub)
    {
        subs.Remove(sub);
    }

    /// <summary>
    /// Returns null when there is no group to join.
    /// </summary>
    public LODSub RegisterTo(GameObject obj)
    {
        var sub = Nearest(obj.transform.position);
        if (sub != null) sub.Register(obj);
        return sub;
    }

    public LODSub RegisterTo(Component[] comps)
    {
        var sub = Nearest(comps[0].transform.position);
        if (sub != null) sub.Register(comps);
        return sub;
    }

    private LODSub Nearest(Vector3 pos)
    {
        LODSub best = null;
        for (int i = 0; i < subs.Count; i++)
        {
            if (best == null || (subs[i].transform.position - pos).sqrMagnitude < (best.transform.position - pos).sqrMagnitude)
                best = subs[i];
        }
        return best;
    }

    private void Update()
    {
        var pos = Sing<Player>.get.transform.position;
        for (int i = 0; i < subs.Count; i++)
        {
            if ((subs[i].transform.position - pos).magnitude <= subs[i].Distance)
                subs[i].Activate();
            else
                subs[i].Deactivate();
        }
    }
}
