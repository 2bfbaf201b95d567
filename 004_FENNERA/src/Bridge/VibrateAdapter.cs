using FENNERA.Executor;
using UnityEngine;

namespace FENNERA.Bridge
{
    /// <summary>
    /// Vibration through Unity's handheld API, which has a single fixed-length vibration.
    /// </summary>
    internal class VibrateAdapter : VibrateExecutor.Handle, Priority
    {
        public string ModuleName => this.GetType().Name;

        public int Priority => 1;

        public void VibrateShort()
        {
            Handheld.Vibrate();
        }

        public void VibrateLong()
        {
            Handheld.Vibrate();
        }
    }
}
