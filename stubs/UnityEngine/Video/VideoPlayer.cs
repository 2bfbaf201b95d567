// Stand-in for Unity's UnityEngine.Video: a clip "plays" for its length on the frame clock, then raises loopPointReached.
namespace UnityEngine.Video
{
    public enum VideoRenderMode { RenderTexture = 2 }
    public enum VideoAudioOutputMode { Direct = 2 }

    public sealed class VideoClip : Object
    {
        [SerializeField] double m_length;
        [SerializeField] uint m_width;
        [SerializeField] uint m_height;
        [SerializeField] double m_frameRate = 30;

        public double length => m_length;
        public uint width => m_width;
        public uint height => m_height;
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler started;

        float m_audioVolume = 1f;

        public VideoClip clip { get; set; }
        public string url { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isLooping { get; set; }
        public VideoRenderMode renderMode { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; }
        public RenderTexture targetTexture { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool isPrepared { get; private set; }
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }
        public double time { get; set; }
        public double length => clip != null ? clip.length : 0;

        /// <summary>
        /// trackIndex is ignored and the volume is only stored, so it never reaches any sound;
        /// Unity's VideoPlayer sets the volume of the given audio track.
        /// </summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume) => m_audioVolume = volume;

        // Preparing takes one frame; playing advances time by the frame clock and ends at the clip's length.
        public void Prepare()
        {
            if (isPrepared || (clip == null && string.IsNullOrEmpty(url))) return;
            m_preparing = true;
        }

        bool m_preparing;

        public void Play()
        {
            if (!isPrepared) { Prepare(); m_playAfterPrepare = true; return; }
            isPlaying = true;
            isPaused = false;
            started?.Invoke(this);
        }

        bool m_playAfterPrepare;

        public void Pause() { isPlaying = false; isPaused = true; }

        public void Stop()
        {
            isPlaying = false;
            isPaused = false;
            isPrepared = false;
            time = 0;
        }

        void Update()
        {
            if (m_preparing)
            {
                m_preparing = false;
                isPrepared = true;
                prepareCompleted?.Invoke(this);
                if (m_playAfterPrepare) { m_playAfterPrepare = false; Play(); }
                return;
            }
            if (!isPlaying) return;
            time += Time.deltaTime * playbackSpeed;
            if (time >= length)
            {
                if (isLooping) time -= length;
                else { time = length; isPlaying = false; }
                loopPointReached?.Invoke(this);
            }
        }
    }
}
