/*
 * Plays legacy Animation clips on unscaled time by setting the clip's normalized time by hand and
 * sampling it each frame. It calls back through an animation event when a clip reaches its end.
 * Play chooses the clip, resets progress and stores the callback, and EndFunc is the event target
 * that runs that callback.
 */
using System;
using UnityEngine;

namespace JalmeDex
{
    public class Ex_legacyAnimCtr : MonoBehaviour
    {
        Animation _ani;
        string _name;
        Action _endCall = null;

        float progressTime;

        void Awake()
        {
            _ani = GetComponent<Animation>();
            _name = _ani.clip.name;
        }

        void OnEnable()
        {
            progressTime = 0;
        }

        void Update()
        {
            if (_ani.isActiveAndEnabled == false)
            {
                return;
            }
            AnimationState animcState = _ani[_name];
            progressTime += Time.unscaledDeltaTime;
            // For example, a 2 second clip is sampled at normalized time 0.25 after 0.5 real
            // seconds.
            animcState.normalizedTime = progressTime / animcState.length;
            //正常播放动画
            _ani.Sample();
        }

        public void Play(string clipName, Action callBack = null)
        {
            progressTime = 0;
            _name = clipName;
            _endCall = callBack;
            if (_ani == null)
            {
                _ani = GetComponent<Animation>();
            }
            AnimationClip ac = _ani.GetClip(clipName);
            // The event is added to the clip asset itself, so any Animation playing that clip will
            // try to call EndFunc.
            AnimationEvent ae = new AnimationEvent();
            ae.functionName = "EndFunc";
            ae.time = ac.length;
            // The end event is added to the clip only once, so EndFunc runs once per play.
            if (!Array.Exists(ac.events, e => e.functionName == "EndFunc"))
            {
                ac.AddEvent(ae);
            }
            _ani.Play(_name);
        }

        public void EndFunc()
        {
            if (_endCall != null)
            {
                _endCall();
            }
        }
    }
}
