// The start: plays the engine's part as Unity would at launch. It loads scene 0, runs the frames for
// the game time given (seconds, by default long enough to reach the menu), then prints the active
// scene, the texts of the active UI Text elements and the engine's log.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
    public static void Main(string[] args)
    {
        float seconds = args.Length > 0 ? float.Parse(args[0], CultureInfo.InvariantCulture) : 15;
        Scenes.Register();
        SceneManager.LoadScene(0);
        EngineLoop.Run(seconds);
        Console.WriteLine($"Scene: {SceneManager.GetActiveScene().buildIndex} '{SceneManager.GetActiveScene().name}'");
        Console.WriteLine("Texts:");
        foreach (var text in UnityEngine.Object.FindObjectsOfType<Text>())
            if (text.enabled) Console.WriteLine("  " + text.text);
        Console.WriteLine("Log:");
        foreach (var line in EngineLoop.log) Console.WriteLine("  " + line);
    }
}
