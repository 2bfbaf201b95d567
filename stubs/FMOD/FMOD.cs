// Stand-in for the FMOD Studio API: event instances keep their state, volume and pause flag, and play no sound.
using System.Security.Cryptography;
using System.Text;

namespace FMOD
{
    public enum RESULT
    {
        OK,
        ERR_INVALID_HANDLE = 30,
        ERR_EVENT_NOTFOUND = 74,
    }

    public struct GUID
    {
        public int Data1;
        public int Data2;
        public int Data3;
        public int Data4;

        public GUID(global::System.Guid guid)
        {
            byte[] b = guid.ToByteArray();
            Data1 = global::System.BitConverter.ToInt32(b, 0);
            Data2 = global::System.BitConverter.ToInt32(b, 4);
            Data3 = global::System.BitConverter.ToInt32(b, 8);
            Data4 = global::System.BitConverter.ToInt32(b, 12);
        }
    }
}

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED = 2,
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
    }

    // The studio system knows every event path (banks are taken as loaded), so a lookup by path or "{guid}" succeeds.
    public struct System
    {
        public RESULT lookupID(string path, out GUID id)
        {
            id = default;
            if (string.IsNullOrEmpty(path)) return RESULT.ERR_EVENT_NOTFOUND;
            if (path.StartsWith("{"))
            {
                if (!global::System.Guid.TryParse(path, out var g)) return RESULT.ERR_EVENT_NOTFOUND;
                id = new GUID(g);
                return RESULT.OK;
            }
            if (!path.StartsWith("event:/") && !path.StartsWith("snapshot:/")) return RESULT.ERR_EVENT_NOTFOUND;
            // The ID is built from an MD5 hash of the path text. One path therefore always gives
            // the same ID, but not the ID that FMOD Studio gave the event.
            id = new GUID(new global::System.Guid(MD5.HashData(Encoding.UTF8.GetBytes(path))));
            return RESULT.OK;
        }
    }

    public struct EventInstance
    {
        internal sealed class State
        {
            public string path;
            public PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
            public float volume = 1f;
            public bool paused;
            public bool released;
        }

        State handle;

        internal EventInstance(string path) => handle = new State { path = path };

        public bool isValid() => handle != null && !handle.released;

        public void clearHandle() => handle = null;

        public RESULT start()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            handle.playback = PLAYBACK_STATE.PLAYING;
            return RESULT.OK;
        }

        // Nothing sounds, so a fade-out has nothing left to play and the event stops at once.
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            handle.playback = PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        public RESULT release()
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            // FMOD only marks a released instance for destruction and lets a playing one go on
            // until it stops. This stub stops it at once, and every later call through any copy of
            // the handle returns ERR_INVALID_HANDLE, since copies share one State.
            handle.playback = PLAYBACK_STATE.STOPPED;
            handle.released = true;
            return RESULT.OK;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            if (!isValid())
            {
                state = PLAYBACK_STATE.STOPPED;
                return RESULT.ERR_INVALID_HANDLE;
            }
            state = handle.playback;
            return RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            handle.paused = paused;
            return RESULT.OK;
        }

        public RESULT setVolume(float volume)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            handle.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            if (!isValid())
            {
                volume = 0f;
                return RESULT.ERR_INVALID_HANDLE;
            }
            volume = handle.volume;
            return RESULT.OK;
        }
    }
}
