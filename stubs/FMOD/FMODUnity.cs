// Stand-in for FMOD for Unity: the runtime manager hands out event instances, keeps listener places and plays nothing.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : PropertyAttribute
    {
    }

    public class EventNotFoundException : Exception
    {
        public EventNotFoundException(string path) : base("[FMOD] Event not found: " + path) { }
    }

    public static class RuntimeUtils
    {
        // The native libraries are not loaded here, so their load order has nothing to enforce.
        public static void EnforceLibraryOrder() { }
    }

    public static class RuntimeManager
    {
        static readonly Dictionary<int, GameObject> s_listeners = new Dictionary<int, GameObject>();

        public static FMOD.Studio.System StudioSystem => default;

        public static void SetListenerLocation(int listenerIndex, GameObject gameObject) => s_listeners[listenerIndex] = gameObject;

        public static FMOD.Studio.EventInstance CreateInstance(string path)
        {
            if (StudioSystem.lookupID(path, out _) != FMOD.RESULT.OK) throw new EventNotFoundException(path);
            return new FMOD.Studio.EventInstance(path);
        }

        public static void PlayOneShot(string path, Vector3 position = default)
        {
            var instance = CreateInstance(path);
            instance.start();
            instance.release();
        }
    }
}
