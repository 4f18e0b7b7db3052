/*
 * Plays the intro clip once, then schedules the source's own clip to start on the DSP clock
 * exactly when the intro ends.
 */
using UnityEngine;

public class LoopAudio : MonoBehaviour
{
	private AudioSource musicSource;
	public AudioClip musicStart;
	void Start()
	{
		musicSource = GetComponent<AudioSource>();
		musicSource.PlayOneShot(musicStart);
		musicSource.PlayScheduled(AudioSettings.dspTime + musicStart.length);
	}
	void Update()
	{

	}
}
