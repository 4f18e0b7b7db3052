/*
 * Adds an AudioSource at Start and plays clip on it in an endless loop.
 */
using UnityEngine;

public class TestWhistle : MonoBehaviour
{
    AudioSource source;
    public AudioClip clip;

    private void Start() {
        source = gameObject.AddComponent<AudioSource>();
        source.clip = clip;
        source.loop = true;
        source.Play();
    }
}
