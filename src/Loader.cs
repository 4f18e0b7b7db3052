using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The loading screen kept across scenes; MenuManager shows the header and fills the bar while a
/// scene loads.
/// </summary>
public class Loader : MonoBehaviour
{
    public GameObject loadingHeader;
    public Image loadProgress;
}
