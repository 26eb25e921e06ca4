// Stand-in for the game engine's video player (UnityEngine.Video): holds what is set on it and
// plays nothing; its clock runs on the unscaled game time while it "plays".
namespace UnityEngine.Video
{
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }

    public class VideoPlayer : Behaviour
    {
        private bool _playing;
        private double _startedAt, _offset;

        public string url { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.CameraFarPlane;
        public RenderTexture targetTexture { get; set; }
        /// <summary>Nothing is decoded, so every video is empty.</summary>
        public double length => 0;
        public bool isPlaying => _playing;

        public double time
        {
            get => _playing ? _offset + (Time.unscaledTime - _startedAt) : _offset;
            set { _offset = value; _startedAt = Time.unscaledTime; }
        }

        public void Play()
        {
            if (_playing) return;
            _playing = true;
            _startedAt = Time.unscaledTime;
        }

        public void Pause()
        {
            _offset = time;
            _playing = false;
        }

        public void Stop()
        {
            _playing = false;
            _offset = 0;
        }
    }
}
