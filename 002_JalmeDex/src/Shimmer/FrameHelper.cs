/*
 * Records, on one shared Stopwatch, the millisecond mark at which each Unity frame was first seen,
 * so Print can log how long the current frame has been running. RecordFrameStartTime has to be
 * called early in each frame for that mark to be meaningful. IsFrameBusy takes a busy level but
 * returns false for every level.
 */
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;

namespace Shimmer
{
    public static class FrameHelper
    {
        /// <summary>
        /// -1 means no frame has been recorded yet.
        /// </summary>
        private static int _frameCount = -1;

        private static float _frameStartTime;

        private static Stopwatch _stopwatch = Stopwatch.StartNew();



        private static readonly Dictionary<EBusyLevel, float> _busyTimeDict = new Dictionary<EBusyLevel, float>()
            {
                { EBusyLevel.High, 16 },    // 60fps
                { EBusyLevel.Middle, 33 },  // 30fps
                { EBusyLevel.Low, 66 }      // 15fps
            };


        /// <summary>
        /// 当前帧是否繁忙
        /// </summary>
        public static bool IsFrameBusy(EBusyLevel level = EBusyLevel.Middle)
        {
            return false;
        }

        public static void Print()
        {
            // Elapsed time is the Stopwatch reading minus the frame's mark, e.g. 1250 - 1230 logs
            // 20 ms into the frame.
            UnityEngine.Debug.LogError(Time.frameCount.ToString() + ": " + (_stopwatch.ElapsedMilliseconds - _frameStartTime).ToString());
        }

        public static void RecordFrameStartTime()
        {
            int frame = Time.frameCount;
            // The first call sets the mark unconditionally; later calls move it only when
            // Time.frameCount changes, so repeated calls within one frame keep the earliest time.
            if (_frameCount < 0)
            {
                _frameCount = frame;
                _frameStartTime = _stopwatch.ElapsedMilliseconds;
            }
            else
            {
                if (_frameCount != frame)
                {
                    _frameCount = frame;
                    _frameStartTime = _stopwatch.ElapsedMilliseconds;
                }
            }
        }
    }
}
