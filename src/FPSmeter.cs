/*
 * Keeps static frame-rate counters and writes avgFramerate into a UI Text as "N FPS". InitMeter
 * has to find the Text first, since UpdateFPSMeter2 writes to it; each update also resets frameCtr
 * to frameCtrReset.
 */
using UnityEngine;
using UnityEngine.UI;

public static class FPSmeter
{
    public static int frameCtr = 0;
    public static int fpsAverageCtr = 0;
    public static int frameCtrReset = 20;
    public static int fpsAverageCtrReset = 200;
    public static float avgFramerate = 0;
    private static int iAvgFramerate;
    private static Text fpsText;

    private static string FPSTxtStr = "{0} FPS";

    public static void InitMeter(GameObject txtObj)
    {
        if (txtObj != null)
        {
            frameCtr = frameCtrReset;
            fpsText = txtObj.GetComponentInChildren<Text>();
            
            if (fpsText == null)
            {
                Debug.Log("FPSmeter: Error: txtObj.GetComponent<Text>() null");
            }
        }
        else
            Debug.Log("FPSmeter: Error: txtObj null");
    }

    public static void UpdateFPSMeter2()
    {
        frameCtr = frameCtrReset; 
        // The cast truncates toward zero, e.g. 59.7 is shown as 59.
        iAvgFramerate = (int) avgFramerate; // no GC 
        fpsText.text =  string.Format(FPSTxtStr, iAvgFramerate.ToString());
    }

    
}
