/*
 * Publishes the real time between Update calls measured by a Stopwatch, apart from Unity's scaled
 * time.
 */
using UnityEngine;
using System.Diagnostics;

public class TrueTime : MonoBehaviour {
	public static float deltaTime;
	private Stopwatch stopwtch;
	private double lastTime = 0d;
	private void Start() {
		stopwtch = Stopwatch.StartNew();
	}
	private void Update() {
		deltaTime = (float)(stopwtch.Elapsed.TotalSeconds - lastTime);
		if(stopwtch.Elapsed.TotalSeconds > 10d) stopwtch.Restart();
		lastTime = stopwtch.Elapsed.TotalSeconds;
	}
}
