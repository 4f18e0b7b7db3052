/*
 * Sets cursor lock and visibility from a set of names of callers that need a free cursor. Any name
 * in the set unlocks and shows the cursor, and an empty set locks and hides it. ForcedOn and
 * ForcedOff override this until ResetForced, which applies the set's state again.
 */
using System.Collections.Generic;
using UnityEngine;

[Finalize("ClearAll")]
public static class CursorData
{
    static HashSet<string> words;
    static bool forced;
    static CursorData()
    {
        words = new HashSet<string>();
        forced = false;
    }
    /// <summary>
    /// Empties the set without touching the cursor; the new state applies at the next CheckState
    /// call.
    /// </summary>
    public static void ClearAll(){
        words.Clear();
    }
    public static void ResetForced()
    {
        forced = false;
        CheckState();
    }
    public static void ForcedOn()
    {
        forced = true;
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }
    public static void ForcedOff()
    {
        forced = true;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }
    public static void Busy(string name)
    {
        // Remove then Add keeps one entry per name, so Busy twice and Free once leaves the name
        // released.
        words.Remove(name);
        words.Add(name);
        CheckState();
    }
    public static void CheckState()
    {
        // While forced, Busy and Free still update the set, so ResetForced applies whatever the
        // set holds at that moment.
        if (forced) return;
        if (words.Count > 0)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
        else
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
    }
    public static void Free(string name)
    {
        words.Remove(name);
        CheckState();
    }
}
