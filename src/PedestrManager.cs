using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sends pedestrians along the street's LinkedPoint network. Walkers of the scene and walkers
/// returned to the ObjectPool are put back on the street at a point out of the player's sight.
/// </summary>
public class PedestrManager : MonoBehaviour
{
    private LinkedPoint[] points;

    private void Start()
    {
        points = FindObjectsOfType<LinkedPoint>();
        foreach (var walker in FindObjectsOfType<StreetWalker>())
            ObjectPool.Return(walker.gameObject);
    }

    /// <summary>
    /// One pooled walker per frame, when the random point picked is more than 22 m from the camera
    /// and off screen, as StreetWalker requires before it returns to the pool.
    /// </summary>
    private void Update()
    {
        if (points.Length == 0) return;
        var point = points.random();
        var cam = Sing<Player>.get.cam;
        if (Utils.ProjectBy(point.transform.position - cam.transform.position, 1f, 0f, 1f).magnitude <= 22f || Utils.IsVisible(point.transform.position, cam)) return;
        var obj = ObjectPool.Take();
        if (obj == null) return;
        obj.transform.position = point.transform.position;
        obj.SetActive(true);
        obj.GetComponent<StreetWalker>().DoPedestrian(RandomPathFromPoint(point));
    }

    /// <summary>
    /// Random walk over the links until len metres are covered, never turning straight back unless
    /// at a dead end. It stops early at a point with an event (a club door), where the walker may
    /// go in. The start point is not included; a point with no links gives a path of itself.
    /// </summary>
    public LinkedPoint[] RandomPathFromPoint(LinkedPoint from, float len = 20f)
    {
        var path = new List<LinkedPoint>();
        var ways = new List<LinkedPoint>();
        LinkedPoint prev = null, cur = from;
        float walked = 0f;
        while (walked < len && cur.linkedpoints.Length > 0)
        {
            ways.Clear();
            ways.AddRange(cur.linkedpoints);
            if (ways.Count > 1) ways.Remove(prev);
            var next = ways.random();
            walked += (next.transform.position - cur.transform.position).magnitude;
            path.Add(next);
            prev = cur;
            cur = next;
            if (cur.eventType != LinkedPoint.EventType.None) break;
        }
        if (path.Count == 0) path.Add(from);
        return path.ToArray();
    }
}
