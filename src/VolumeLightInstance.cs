using UnityEngine;

/// <summary>
/// Visible light cone of a car headlight, shown while the headlight is on.
/// </summary>
public class VolumeLightInstance : MonoBehaviour
{
    public void State(bool on)
    {
        gameObject.SetActive(on);
    }
}
