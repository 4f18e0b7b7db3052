/*
 * A MonoBehaviour whose Update method has an empty body.
 */
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;
using Steamworks;

public class Menu : MonoBehaviour
{
    private void Update()
    {
        
    }
}
