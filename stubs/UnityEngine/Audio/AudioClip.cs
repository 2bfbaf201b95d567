// Stand-in for Unity's AudioClip: a clip holds its sample data, channels and frequency; its length is what sources play for.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        float[] m_data;
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0;
        public bool loadInBackground => false;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, m_data = new float[lengthSamples * channels] };

        public bool GetData(float[] data, int offsetSamples) { Array.Copy(m_data, offsetSamples, data, 0, Math.Min(data.Length, m_data.Length - offsetSamples)); return true; }
        public bool SetData(float[] data, int offsetSamples) { Array.Copy(data, 0, m_data, offsetSamples, Math.Min(data.Length, m_data.Length - offsetSamples)); return true; }
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
}
