// Stand-in for UnityEngine's AudioClip, AudioSource, AudioListener and AudioSettings (Unity is not on this
// machine): nothing is heard; a source keeps its settings, follows its play position on the audio clock
// and remembers the clip it last played one-shot.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; internal set; }
    }

    public static class AudioSettings
    {
        public static double dspTime => Time.unscaledTime;
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
        public static float volume { get; set; } = 1f;
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;

        bool playing;
        double startedAt;
        float offset;

        float Position => playing ? offset + (float)Math.Max(0.0, AudioSettings.dspTime - startedAt) * pitch : offset;

        public bool isPlaying => playing && clip != null && (loop || Position < clip.length);

        public float time
        {
            get => !isPlaying ? (playing ? 0f : offset) : loop && clip.length > 0f ? Position % clip.length : Position;
            set { offset = value; startedAt = AudioSettings.dspTime; }
        }

        public void Play() => PlayScheduled(AudioSettings.dspTime);

        // A source that was playing starts again from the beginning; a stopped one from where time was set.
        public void PlayScheduled(double time)
        {
            if (playing) offset = 0f;
            playing = true;
            startedAt = time;
        }

        public void Stop()
        {
            playing = false;
            offset = 0f;
        }

        internal AudioClip oneShot;

        public void PlayOneShot(AudioClip clip, float volumeScale = 1f) => oneShot = clip;
    }
}
