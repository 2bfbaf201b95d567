// Stand-in for Unity's AudioSource: plays nothing, but is "playing" for its clip's length (on the unscaled frame clock) or until stopped when looping.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_audioClip;
        [SerializeField] bool m_PlayOnAwake = true;

        // Runtime state lives in one object; an instantiated copy starts with its own.
        sealed class Run
        {
            public AudioSource owner;
            public bool playing, paused;
            public float time;
            public readonly List<float> oneShots = new List<float>();
        }

        Run m_run;
        Run R => m_run != null && ReferenceEquals(m_run.owner, this) ? m_run : m_run = new Run { owner = this };

        public AudioClip clip { get => m_audioClip; set => m_audioClip = value; }
        public float volume { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool isPlaying => (R.playing && !R.paused) || R.oneShots.Count > 0;

        public void Play()
        {
            var r = R;
            r.time = 0;
            r.paused = false;
            r.playing = clip != null;
        }
        public void Stop() { var r = R; r.playing = r.paused = false; r.time = 0; r.oneShots.Clear(); }

        /// <summary>
        /// Unlike Unity, which plays the clip scaled by volumeScale, this stub ignores volumeScale
        /// and only counts the clip's length down.
        /// </summary>
        public void PlayOneShot(AudioClip clip, float volumeScale) { if (clip != null && clip.length > 0) R.oneShots.Add(clip.length); }

        void OnEnable()
        {
            if (m_PlayOnAwake && clip != null) Play();
        }

        void OnDisable() => Stop();

        void Update()
        {
            var r = R;
            float dt = Time.unscaledDeltaTime;
            for (int i = r.oneShots.Count - 1; i >= 0; i--)
                if ((r.oneShots[i] -= dt) <= 0) r.oneShots.RemoveAt(i);
            if (!r.playing || r.paused) return;
            float length = clip != null ? clip.length : 0;
            r.time += dt;
            if (r.time < length) return;
            if (loop && length > 0) r.time %= length;
            else { r.playing = false; r.time = 0; }
        }
    }
}
