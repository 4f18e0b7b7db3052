// Stand-in for UnityEngine.Video (Unity is not on this machine): a video player holds its clip,
// target and playback state; no frames are decoded.
namespace UnityEngine.Video
{
    public enum VideoRenderMode { RenderTexture = 2 }
    public enum VideoAspectRatio { Stretch = 5 }

    public class VideoClip : Object
    {
        [field: SerializeField] public double length { get; set; }
    }

    public class VideoPlayer : Behaviour
    {
        [field: SerializeField] public VideoClip clip { get; set; }
        [field: SerializeField] public VideoRenderMode renderMode { get; set; }
        [field: SerializeField] public RenderTexture targetTexture { get; set; }
        [field: SerializeField] public VideoAspectRatio aspectRatio { get; set; }
        [field: SerializeField] public bool playOnAwake { get; set; } = true;
        [field: SerializeField] public bool isLooping { get; set; }
        public double time { get; set; }
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;
        public void Stop() { isPlaying = false; time = 0; }
    }
}
