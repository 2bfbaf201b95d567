// Stand-in for Unity's Animator: no state machine runs; the state last played advances on the frame clock for its clip's length (1 s without a clip), and parameters keep what is set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path;
        internal float m_Length, m_Time, m_Speed;
        internal bool m_Loop;

        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_Path; }
        public int shortNameHash => m_Name;
        public int fullPathHash => m_Path;
        public float length => m_Length;
        public float normalizedTime => m_Length > 0 ? m_Time / m_Length : 0;
        public float speed => m_Speed;
        public bool loop => m_Loop;
    }

    public class RuntimeAnimatorController : Object
    {
        [SerializeField] AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public virtual AnimationClip[] animationClips => m_AnimationClips.Where(c => c != null).ToArray();

        internal virtual AnimationClip FindClip(string stateName) => animationClips.FirstOrDefault(c => c.name == stateName);
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        readonly Dictionary<string, AnimationClip> m_overrides = new Dictionary<string, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) => runtimeAnimatorController = controller;

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimationClip this[string name]
        {
            get => m_overrides.TryGetValue(name, out var c) ? c : runtimeAnimatorController?.animationClips.FirstOrDefault(x => x.name == name);
            set { if (value == null) m_overrides.Remove(name); else m_overrides[name] = value; }
        }
        public AnimationClip this[AnimationClip clip] { get => this[clip.name]; set => this[clip.name] = value; }

        public override AnimationClip[] animationClips => runtimeAnimatorController == null ? new AnimationClip[0]
            : runtimeAnimatorController.animationClips.Select(c => m_overrides.TryGetValue(c.name, out var o) ? o : c).ToArray();

        internal override AnimationClip FindClip(string stateName)
        {
            var original = runtimeAnimatorController?.FindClip(stateName);
            if (original == null) return null;
            return m_overrides.TryGetValue(original.name, out var o) ? o : original;
        }
    }

    public class Animator : Behaviour
    {
        // Runtime state lives in one object; an instantiated copy starts with its own.
        sealed class Run
        {
            public string state = "";
            public float time;
            public readonly Dictionary<int, float> floats = new Dictionary<int, float>();
            public readonly Dictionary<int, int> ints = new Dictionary<int, int>();
            public readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
            public Animator owner;
        }

        Run m_run;
        Run R => m_run != null && ReferenceEquals(m_run.owner, this) ? m_run : m_run = new Run { owner = this };

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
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
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) => CrossFade(stateName, normalizedTransitionDuration, layer, 0f);
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) => Play(stateName, layer, normalizedTimeOffset);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration) => CrossFadeInFixedTime(stateName, fixedTransitionDuration, -1, 0f);
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer) => CrossFadeInFixedTime(stateName, fixedTransitionDuration, layer, 0f);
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
        public void SetFloat(int id, float value) => R.floats[id] = value;
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => R.floats.TryGetValue(id, out var v) ? v : 0f;
        public void SetInteger(string name, int value) => R.ints[StringToHash(name)] = value;
        public void SetInteger(int id, int value) => R.ints[id] = value;
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => R.ints.TryGetValue(id, out var v) ? v : 0;
        public void SetBool(string name, bool value) => R.bools[StringToHash(name)] = value;
        public void SetBool(int id, bool value) => R.bools[id] = value;
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => R.bools.TryGetValue(id, out var v) && v;
        // With no transitions to take it, a trigger stays set until reset.
        public void SetTrigger(string name) => SetBool(name, true);
        public void SetTrigger(int id) => SetBool(id, true);
        public void ResetTrigger(string name) => SetBool(name, false);
        public void ResetTrigger(int id) => SetBool(id, false);

        public void Rebind() { var r = R; r.state = ""; r.time = 0; }
        public void StopPlayback() { }
        public void Update(float deltaTime) => R.time += deltaTime * speed;

        void OnDisable()
        {
            if (!keepAnimatorStateOnDisable) Rebind();
        }

        void Update()
        {
            float dt = updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            R.time += dt * speed;
        }
    }
}
