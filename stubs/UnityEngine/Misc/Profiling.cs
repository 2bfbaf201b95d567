// Stand-in for Unity's UnityEngine.Profiling: samples are not recorded; memory figures come from the .NET garbage collector.
using System;

namespace UnityEngine.Profiling
{
    public static class Profiler
    {
        public static bool enabled { get; set; }
        public static void BeginSample(string name) { }
        public static void BeginSample(string name, Object targetObject) { }
        public static void EndSample() { }
        public static long GetMonoUsedSizeLong() => GC.GetTotalMemory(false);
        public static long GetMonoHeapSizeLong() => GC.GetGCMemoryInfo().HeapSizeBytes;
        public static long GetTotalAllocatedMemoryLong() => GC.GetTotalMemory(false);
        public static long GetTotalReservedMemoryLong() => GC.GetGCMemoryInfo().TotalCommittedBytes;
    }
}
