/*
 * Splash screen: loads game settings on Awake, then fades the canvas group in over about one
 * second, holds it for ten seconds, fades it out and loads the scene at build index 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class Preview : MonoBehaviour
{
    [SerializeField]CanvasGroup canvGroup;

    private void Awake()
    {
        GameSettings.LoadSettings();
    }

    IEnumerator Start()
    {
        float timer = 0;
        while (timer < 1)
        {
            yield return null;
            timer += Time.deltaTime;
            canvGroup.alpha = timer;
        }
        canvGroup.alpha = 1;
        yield return new WaitForSeconds(10f);
        timer = 0;
        while(timer < 1)
        {
            yield return null;
            timer += Time.deltaTime;
            canvGroup.alpha = 1 - timer;
        }
        canvGroup.alpha = 0;
        SceneManager.LoadScene(1);
    }
}
