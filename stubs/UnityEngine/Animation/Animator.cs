// Stand-in for Unity's Animator: no state machine runs; enabled, it enters its controller's first clip (its default state); the state last played advances on the frame clock (scaled, or unscaled by its serialized update mode) for its clip's length (1 s without a clip), sending the clip's events to the object by name as their time is passed, and parameters keep what is set.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { UnscaledTime = 2 }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path;
        internal float m_Length, m_Time, m_Speed;
        internal bool m_Loop;

        public float length => m_Length;
        public float normalizedTime => m_Length > 0 ? m_Time / m_Length : 0;
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public virtual AnimationClip[] animationClips => m_AnimationClips.Where(c => c != null).ToArray();

        internal virtual AnimationClip FindClip(string stateName) => animationClips.FirstOrDefault(c => c.name == stateName);
    }

    public class Animator : Behaviour
    {
        // Runtime state lives in one object; an instantiated copy starts with its own.
        sealed class Run
        {
            public string state = "";
            public float time;
            public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
            public readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
            public Animator owner;
        }

        Run m_run;
        Run R => m_run != null && ReferenceEquals(m_run.owner, this) ? m_run : m_run = new Run { owner = this };

        [SerializeField] RuntimeAnimatorController m_Controller;
        [SerializeField] AnimatorUpdateMode m_UpdateMode;

        public RuntimeAnimatorController runtimeAnimatorController { get => m_Controller; set => m_Controller = value; }
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get => m_UpdateMode; set => m_UpdateMode = value; }
        public bool keepAnimatorStateOnDisable { get; set; }

        // Unity's name hash: here the CRC-32 of the UTF-8 name, the same for the same name in every run.
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)~crc;
        }

        AnimationClip CurrentClip => runtimeAnimatorController?.FindClip(R.state);

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);
        public void Play(string stateName, int layer, float normalizedTime)
        {
            var r = R;
            if (r.state != stateName || !float.IsNegativeInfinity(normalizedTime)) r.time = 0;
            r.state = stateName ?? "";
            if (!float.IsNegativeInfinity(normalizedTime)) r.time = normalizedTime * StateLength;
        }
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity)
        {
            Play(stateName, layer);
            if (!float.IsNegativeInfinity(fixedTime)) R.time = fixedTime;
        }

        // No blending here: a cross-fade enters the state at once, from its start.
        public void CrossFade(string stateName, float normalizedTransitionDuration) => CrossFade(stateName, normalizedTransitionDuration, -1, 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => CrossFadeInFixedTime(stateName, fixedTransitionDuration, -1, 0f);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer, float fixedTimeOffset) => PlayInFixedTime(stateName, layer, fixedTimeOffset);

        float StateLength => CurrentClip?.length is float l && l > 0 ? l : 1f;

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            var r = R;
            var clip = CurrentClip;
            return new AnimatorStateInfo
            {
                m_Name = StringToHash(r.state),
                m_Path = StringToHash("Base Layer." + r.state),
                m_Length = StateLength,
                m_Time = r.time,
                m_Speed = speed,
                m_Loop = clip != null && clip.isLooping,
            };
        }

        public void SetFloat(string name, float value) => R.floats[StringToHash(name)] = value;
        public void SetBool(string name, bool value) => R.bools[StringToHash(name)] = value;

        public void Rebind() { var r = R; r.state = ""; r.time = 0; }
        public void StopPlayback() { }
        public void Update(float deltaTime) => R.time += deltaTime * speed;

        void OnEnable()
        {
            if (R.state == "" && runtimeAnimatorController?.animationClips.FirstOrDefault() is AnimationClip c) Play(c.name);
        }

        void OnDisable()
        {
            if (!keepAnimatorStateOnDisable) Rebind();
        }

        void Update()
        {
            float dt = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            var r = R;
            float from = r.time > 0 ? r.time : float.NegativeInfinity;
            r.time += dt * speed;
            if (CurrentClip is AnimationClip clip && clip.length > 0) clip.SendEvents(gameObject, from, r.time, clip.isLooping);
        }
    }
}
