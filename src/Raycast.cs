/*
 * Base for objects that react to the player's raycast: subclasses must implement OnRaycast, and
 * the start, end and during hooks do nothing unless overridden. manualtags defaults to the
 * interact tag.
 */
using UnityEngine;

public abstract class Raycast : MonoBehaviour
{
    public string[] manualtags = new string[] { Tags.interact };

    public abstract void OnRaycast(float dist);

    public virtual void StartRaycast(float dist)
    {
    }

    public virtual void EndRaycast(float dist)
    {
    }

    public virtual void DuringCast(float dist)
    {
    }
}
