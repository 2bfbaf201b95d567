/*
 * Pooled record for a scheduled callback: ID, plain or long-argument callbacks, start, end and
 * interval times, loop counters and destroy flag.
 */
using System;

namespace Shimmer
{
    public class Timer : PoolObj
    {
        public long ID;
        public Action<long> CallBackArg;
        public Action CallBack;
        public float StartTime;
        public float EndTime;
        public float Interval;
        public int Loop;
        public int LoopIndex;
        public bool IsDestroy;
        public long Arg01;
        public Action<long> FinishCallBack;
    }
}
