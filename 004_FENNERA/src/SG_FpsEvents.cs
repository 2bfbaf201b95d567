using UnityEngine;

namespace FENNERA
{
    /// <summary>
    /// Measures the frame rate on the SDK's persistent object: frames counted over each half
    /// second of unscaled time.
    /// </summary>
    public class SG_FpsEvents : SGDDOLSingleton<SG_FpsEvents>
    {
        private const float Interval = 0.5f;

        private static float realTimeFPS = 0;

        /// <summary>
        /// The last measured frames per second (0 before the first measurement).
        /// </summary>
        public static float RealTimeFPS => realTimeFPS;

        private bool isWorking = false;
        private int frames = 0;
        private float elapsed = 0;

        public void StartWork()
        {
            if (isWorking) return;
            isWorking = true;
            frames = 0;
            elapsed = 0;
        }

        public void StopWork()
        {
            isWorking = false;
        }

        void Update()
        {
            if (!isWorking) return;
            frames++;
            elapsed += Time.unscaledDeltaTime;
            if (elapsed < Interval) return;
            realTimeFPS = frames / elapsed;
            frames = 0;
            elapsed = 0;
        }
    }
}
