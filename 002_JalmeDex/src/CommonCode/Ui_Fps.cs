using System;
using UnityEngine;
using UnityEngine.UI;

namespace CommonCode
{
    /// <summary>
    /// Shows a frame-rate readout averaged over each updateInterval; it disables itself when no
    /// Text is assigned.
    /// </summary>
    public class Ui_Fps : MonoBehaviour
    {
        public Text _fps;
        public bool _showRes;

        private float accum = 0; // Time accumulated over the interval
        private int frames = 0; // Frames drawn over the interval
        private float timeleft; // Left time for current interval
		public float updateInterval = 0.5f;

		private void Start()
        {
            if (!_fps)
            {
                enabled = false;
                return;
            }

            timeleft = updateInterval;
        }
        /// <summary>
        /// Uses unscaled time so a paused or slowed Time.timeScale does not skew the count. For
        /// example, 30 frames over 0.5 s shows "60 FPS".
        /// </summary>
        void OnRenderObject()
        {
            // Add deltaTime to counters
            timeleft -= Time.unscaledDeltaTime;
            accum += Time.unscaledDeltaTime;
            frames++;

            // Interval ended - update GUI text and start new interval
            if (timeleft <= 0.0)
            {
                // display no fractional digits (F0 format)
                float fps = frames / accum;
                var format = _showRes ? String.Format("<{0}x{1}>{2:F0} FPS", Screen.width, Screen.height, fps) : String.Format("{0:F0} FPS", fps);
                _fps.text = format;
                timeleft = updateInterval;
                accum = 0.0F;
                frames = 0;
            }
        }
    }
}
