/*
 * Abstract MonoBehaviour base for components that react to commands by string tag or key code and
 * list the tags and keys they accept.
 */
using UnityEngine;
public abstract class CommandReceiver : MonoBehaviour
{
    public abstract void OnReceiveCommand(string tag, object source, object arg);
    public abstract void OnReceiveCommand(KeyCode code, object source, object arg);

    public IBusy rootBusier;
    public abstract KeyCode[] kcodes { get; }
    public abstract string[] rTag { get; }
    public virtual void OnUpdate()
    {
    }
}
