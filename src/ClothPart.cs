/*
 * Deactivates each listed object that is active whenever this component is enabled.
 */
using UnityEngine;

public class ClothPart : MonoBehaviour
{
    public GameObject[] disables;
    private void OnEnable()
    {
        Utils.Modify(disables, x => { if (x.activeSelf)x.SetActive(false); });
    }
}
