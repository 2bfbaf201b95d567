// Stand-in for Unity's AudioClip: a clip holds its sample count, channels and frequency; its length is what sources play for.
namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int channels { get; private set; } = 1;
        public int frequency { get; private set; } = 44100;
        public float length => frequency > 0 ? (float)samples / frequency : 0;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency };
    }
}
