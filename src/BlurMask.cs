using UnityEngine;

/// <summary>
/// Area kept sharp while the screen is blurred, such as the phone's viewfinder.
/// </summary>
public class BlurMask : MonoBehaviour
{
    public void Activate(bool state)
    {
        gameObject.SetActive(state);
    }
}
