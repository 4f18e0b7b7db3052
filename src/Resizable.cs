/*
 * Forwards Unity's child-list change notification to the assigned AutoResize and does nothing when
 * none is set.
 */
using UnityEngine;

public class Resizable : MonoBehaviour
{
    public AutoResize instance;

    private void OnTransformChildrenChanged()
    {
        if (instance == null)
            return;
        instance.OnChildrenChanged();
    }
}
