using UnityEngine;

/// <summary>
/// Strength of the full-screen blur behind dialogs, the phone camera and the pause menu. The fade
/// runs on unscaled time, so it still moves while the pause menu holds timeScale at 0.
/// </summary>
public static class GaussianBlur
{
    /// <summary>
    /// The camera whose image is blurred; the player sets it at start.
    /// </summary>
    public static Camera activeCam;

    private static float from, to, startTime, length;

    /// <summary>
    /// 0 is sharp and 1 fully blurred; between SetIntensity calls it moves linearly to the target.
    /// </summary>
    public static float intensity => length <= 0f ? to : Mathf.Lerp(from, to, (Time.unscaledTime - startTime) / length);

    /// <summary>
    /// Fades from the current strength, so a call during a fade turns it around smoothly.
    /// </summary>
    public static void SetIntensity(float target, float seconds)
    {
        from = intensity;
        to = target;
        startTime = Time.unscaledTime;
        length = seconds;
    }
}
