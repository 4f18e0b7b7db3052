/*
 * At Start, registers either the whole GameObject or the listed components with ObjectLOD, which
 * returns the LODSub that will toggle them. OnDestroy unregisters them with destroy set, so
 * nothing is re-enabled.
 */
using UnityEngine;

public class LODItem : MonoBehaviour
{
    public bool hideGameObject = false;
    /// <summary>
    /// Components toggled through their enabled property; the default holds one empty slot.
    /// </summary>
    public Component[] beh = new Component[1];
    private LODSub t;

    // Use this for initialization
    public void Start()
    {
        if (hideGameObject)
            t = Sing<ObjectLOD>.get.RegisterTo(gameObject);
        else
            t = Sing<ObjectLOD>.get.RegisterTo(beh);
    }

    private void OnDestroy()
    {
        // t stays null if Start never ran, and then nothing is unregistered.
        if (t != null)
        {
            if (hideGameObject)
                t.UnRegister(gameObject, true);
            else
                t.UnRegister(beh, true);
        }
    }

}
