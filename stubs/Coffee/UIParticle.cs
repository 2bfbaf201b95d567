// Stand-in for Coffee's UIParticle: a UI graphic that holds its playing state and draws no particles.
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    public class UIParticle : MaskableGraphic
    {
        public bool isPlaying { get; private set; }

        public void Play() => isPlaying = true;
    }
}
