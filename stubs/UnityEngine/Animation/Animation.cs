// Stand-in for Unity's legacy Animation: clips play for their length on the frame clock (looping by wrap mode), queued clips follow, and clip events are sent to the object by name when their time is passed.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }

    // Serialized as Unity serializes a clip's events (the string parameter as `data`).
    public sealed class AnimationEvent
    {
        public float time;
        public string functionName = "";
        string data = "";
        public Object objectReferenceParameter;
        public float floatParameter;
        public int intParameter;
        public string stringParameter { get => data; set => data = value; }
    }

    public sealed class AnimationClip : Object
    {
        [SerializeField] float m_Length = 1f;
        [SerializeField] WrapMode m_WrapMode;
        [SerializeField] List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip() { }

        /// <summary>
        /// The length is a stored value here, unlike Unity, which takes a clip's length from its
        /// curves.
        /// </summary>
        public float length => m_Length;
        public WrapMode wrapMode { get => m_WrapMode; set => m_WrapMode = value; }
        public bool isLooping => m_WrapMode == WrapMode.Loop || m_WrapMode == WrapMode.PingPong;
        public AnimationEvent[] events
        {
            get => m_Events.ToArray();
            set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); }
        }
        public void AddEvent(AnimationEvent evt) { if (evt != null) m_Events.Add(evt); }

        // Sends the events whose time is passed in (from, to], on each loop of a looping play, to the object by name.
        internal void SendEvents(GameObject go, float from, float to, bool loops)
        {
            int firstLoop = loops ? Mathf.FloorToInt(Math.Max(from, 0) / length) : 0;
            int lastLoop = loops ? Mathf.FloorToInt(to / length) : 0;
            for (int loop = firstLoop; loop <= lastLoop; loop++)
                foreach (var e in events)
                {
                    float t = e.time + loop * length;
                    if (t > from && t <= to)
                        SendEvent(go, e);
                }
        }

        static void SendEvent(GameObject go, AnimationEvent e)
        {
            if (string.IsNullOrEmpty(e.functionName) || go == null) return;
            object arg = e.objectReferenceParameter != null ? e.objectReferenceParameter
                : !string.IsNullOrEmpty(e.stringParameter) ? e.stringParameter
                : e.floatParameter != 0 ? e.floatParameter
                : e.intParameter != 0 ? (object)e.intParameter : null;
            // Unity chooses the argument by the receiving method's parameter type and logs an
            // error when no receiver exists. This stub sends the first non-empty parameter and
            // ignores a missing receiver, so a float or int of 0 is sent with no argument at all.
            if (arg == null) go.SendMessage(e.functionName, SendMessageOptions.DontRequireReceiver);
            else go.SendMessage(e.functionName, arg, SendMessageOptions.DontRequireReceiver);
        }
    }

    public sealed class AnimationState
    {
        internal Animation m_owner;
        internal float m_lastEventTime = float.NegativeInfinity;

        internal AnimationState(Animation owner, AnimationClip clip, string name)
        {
            m_owner = owner;
            this.clip = clip;
            this.name = name;
        }

        public AnimationClip clip { get; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float length => clip != null ? clip.length : 0f;
        public float normalizedTime { get => length > 0 ? time / length : 0; set => time = value * length; }
        public WrapMode wrapMode { get; set; }
        public int layer { get; set; }
        internal bool Loops => (wrapMode == WrapMode.Default ? m_owner.wrapMode : wrapMode) is WrapMode.Loop or WrapMode.PingPong
            || (wrapMode == WrapMode.Default && m_owner.wrapMode == WrapMode.Default && clip != null && clip.isLooping);
        internal bool Holds => (wrapMode == WrapMode.Default ? m_owner.wrapMode : wrapMode) == WrapMode.ClampForever;
    }

    public sealed class Animation : Behaviour, IEnumerable
    {
        [SerializeField] AnimationClip m_Animation;
        [SerializeField] AnimationClip[] m_Animations = new AnimationClip[0];
        [SerializeField] WrapMode m_WrapMode;
        [SerializeField] bool m_PlayAutomatically = true;

        // Runtime state lives in one object; an instantiated copy starts with its own.
        sealed class Run
        {
            public Animation owner;
            public readonly List<AnimationState> states = new List<AnimationState>();
            public readonly List<string> queue = new List<string>();
        }

        Run m_run;
        Run R
        {
            get
            {
                if (m_run != null && ReferenceEquals(m_run.owner, this)) return m_run;
                m_run = new Run { owner = this };
                foreach (var c in m_Animations.Append(m_Animation).Where(c => c != null).Distinct())
                    m_run.states.Add(new AnimationState(this, c, c.name));
                return m_run;
            }
        }

        public AnimationClip clip { get => m_Animation; set => m_Animation = value; }
        public WrapMode wrapMode { get => m_WrapMode; set => m_WrapMode = value; }

        public AnimationState this[string name] => R.states.FirstOrDefault(s => s.name == name);
        public IEnumerator GetEnumerator() => R.states.ToList().GetEnumerator();
        public AnimationClip GetClip(string name) => this[name]?.clip;

        public void AddClip(AnimationClip clip, string newName)
        {
            if (clip == null) return;
            R.states.RemoveAll(s => s.name == newName);
            R.states.Add(new AnimationState(this, clip, newName));
        }

        public bool isPlaying => R.states.Any(s => s.enabled);
        public bool IsPlaying(string name) => this[name]?.enabled ?? false;

        public bool Play() => Play(PlayMode.StopSameLayer);
        public bool Play(PlayMode mode) => m_Animation != null && Play(this[m_Animation.name] != null ? m_Animation.name : AddDefault(), mode);
        public bool Play(string animation) => Play(animation, PlayMode.StopSameLayer);
        public bool Play(string animation, PlayMode mode)
        {
            var s = this[animation];
            if (s == null) { Debug.LogWarning($"The animation state {animation} could not be played because it couldn't be found!"); return false; }
            foreach (var o in R.states) if (o != s && (mode == PlayMode.StopAll || o.layer == s.layer)) Stop(o);
            R.queue.Clear();
            if (!s.enabled) { s.time = 0; s.m_lastEventTime = float.NegativeInfinity; }
            s.enabled = true;
            s.weight = 1f;
            return true;
        }

        string AddDefault() { AddClip(m_Animation, m_Animation.name); return m_Animation.name; }

        /// <summary>
        /// There is no fade: the clip starts at once at full weight, unlike Unity, which blends the
        /// clip in over time.
        /// </summary>
        public void CrossFade(string animation) => Play(animation);

        // A queued clip starts when the playing ones end (CompleteOthers), or at once (PlayNow).
        public AnimationState PlayQueued(string animation) => PlayQueued(animation, QueueMode.CompleteOthers);
        /// <summary>
        /// The clip's existing state is returned and later restarted. Unity instead returns a new
        /// copy of the state for each queued play.
        /// </summary>
        public AnimationState PlayQueued(string animation, QueueMode queue)
        {
            var s = this[animation];
            if (s == null) return null;
            if (queue == QueueMode.PlayNow || !isPlaying) { Play(animation); return s; }
            R.queue.Add(animation);
            return s;
        }

        public void Stop() { foreach (var s in R.states) Stop(s); R.queue.Clear(); }
        static void Stop(AnimationState s) { s.enabled = false; s.time = 0; s.weight = 0; }

        // Evaluates the states at their current times: fires the events whose time has been passed.
        public void Sample() { foreach (var s in R.states.ToArray()) if (s.enabled) FireEvents(s); }

        void OnEnable()
        {
            if (m_PlayAutomatically && m_Animation != null) Play();
        }

        void OnDisable() => Stop();

        /// <summary>
        /// Only the times and events of the states change here. No curve is applied to the object,
        /// unlike Unity, which animates the object's properties from the enabled states.
        /// </summary>
        void Update()
        {
            foreach (var s in R.states.ToArray())
            {
                if (!s.enabled) continue;
                s.time += Time.deltaTime * s.speed;
                FireEvents(s);
                if (s.length > 0 && s.time >= s.length && !s.Loops && !s.Holds) Stop(s);
            }
            if (R.queue.Count > 0 && !isPlaying)
            {
                var next = R.queue[0];
                R.queue.RemoveAt(0);
                var s = this[next];
                if (s != null) { s.time = 0; s.m_lastEventTime = float.NegativeInfinity; s.enabled = true; s.weight = 1f; }
            }
        }

        void FireEvents(AnimationState s)
        {
            if (s.clip == null || s.length <= 0) return;
            float from = s.m_lastEventTime, to = s.time;
            s.m_lastEventTime = to;
            if (to < from) from = float.NegativeInfinity;
            s.clip.SendEvents(gameObject, from, to, s.Loops);
        }
    }
}
