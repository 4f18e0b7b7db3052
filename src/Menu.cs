using UnityEngine;
using UnityEngine.UI;
using Club.SoundManager;
using Club.Localization;
using Newtonsoft.Json;
using Steamworks;
using Club.Ach;
using Club.Modding;

/// <summary>
/// Has no behaviour; Update is empty.
/// </summary>
public class Menu : MonoBehaviour
{
    private void Update()
    {
        
    }
}
