/*
 * Base component for window content: holds the owning ComputerWindow and empty virtual lifecycle
 * hooks that subclasses override.
 */
using UnityEngine;

public class WindowData : MonoBehaviour
{
    public ComputerWindow wnd;

    public virtual void Initialize()
    {

    }

    public virtual void OnOpen()
    {

    }

    public virtual void OnClose()
    {
        
    }

    public virtual void OnRollup(bool state)
    {
        
    }

    public virtual void OnFullScreen(bool state)
    {
        
    }
}
