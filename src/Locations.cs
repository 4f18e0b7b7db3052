/*
 * Keeps an ordered list of localities and moves the player's navigation root to one of them. The
 * target height is mirrored, and the view is turned to that viewpoint's orientation.
 */
using System.Collections.Generic;
using UnityEngine;

public class Locations 
{
    private readonly List<Locality> locations = new();

    /// <summary>
    /// Static, so the cursor and count are shared by every Locations instance; size follows
    /// whichever list was added to last.
    /// </summary>
    private static int currentIndex;
    private static int size;

    public void AddLocale(Locality loc)
    {
        locations.Add(loc);
        size = locations.Count;
    }

    public Locality Next()
    {
        // Advances and wraps. With 4 entries and index 3, the index becomes 4, which fails the
        // check, so it resets to 0. The first call returns index 1, and an empty list throws.
        currentIndex = ((currentIndex = currentIndex + 1) < size) ? currentIndex : 0;
        return locations[currentIndex];
    }

    public void ReverseMoveTo(Locality loc)
    {
        var pos = loc.repTrans.localPosition + loc.GetOffset();
        // Local position (10, 1, -15) plus a zero offset lands the root at (10, -1, -15).
        pos.y = -pos.y; //Reverse Y axis 
        CFO.CFOPlayerMovef.CFONavRootTrans.position = pos;
        CFO.CFOPlayerViewf.ChangeToNewViewRotation(loc.GetVp().orientation);

    }
    /// <summary>
    /// Same move by list index; an index outside the list throws.
    /// </summary>
    public void ReverseMoveTo(int locIndex)
    {
        Vector3 pos = locations[locIndex].repTrans.localPosition + locations[locIndex].GetOffset();
        pos.y = -pos.y; //Reverse Y axis 
        CFO.CFOPlayerMovef.CFONavRootTrans.position = pos;
        CFO.CFOPlayerViewf.ChangeToNewViewRotation(locations[locIndex].GetVp().orientation);
    }
}
