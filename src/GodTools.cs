/*
 * When wear_tear is set, hands weartear to the sibling TechnicItem once, at Start.
 */
using UnityEngine;

public class GodTools : MonoBehaviour
{
    public bool wear_tear;
    public float weartear;

    void Start()
    {
        if (wear_tear)
        {
            GetComponent<TechnicItem>().SetWearTearExtern(weartear);
        }
    }
}
