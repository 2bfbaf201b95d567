/*
 * Countdown bar shown as a singleton that is instantiated from a resource prefab on first access.
 * Timing restarts a coroutine that updates the remaining-time text once per whole second and
 * speeds up a warning animation as the end nears. The coroutine starts a heartbeat sound when ten
 * or fewer seconds remain and calls the given callback at zero. Disabling the bar stops the sound.
 */
using System;
using System.Collections;
using CommonCode;
using UnityEngine;
using UnityEngine.UI;
using JalmeDex;

namespace Season2
{
    public class S2BattleBar : MonoBehaviour
    {
        public Text timeTxt;
        public Animator txtAni;
        static S2BattleBar _instance;

        public static S2BattleBar instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = Instantiate(ResLoader.Load<S2BattleBar>("Canvas_S2/S2BattleBar"));
                    _instance.gameObject.SetActive(true);
                }

                return _instance;
            }
        }

        void Awake()
        {
            // Binds the bar's Canvas to the camera tagged main at the time the bar wakes.
            this.GetComponent<Canvas>().worldCamera = Camera.main;
        }

        private void OnEnable()
        {
            txtAni.Play("idle");
        }

        private void OnDisable()
        {
            JalmeDex.Ex.fmod_stop("s2_timeWarning");
        }

        public static void HideInstance()
        {
            if (_instance != null)
                _instance.Hide();
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        float _overTime;
        float _totalTime;

        
        Action _onFinishTiming;
        public float maxWarningSpeed = 10;
        /// <summary>
        /// Each call starts a new coroutine; any earlier run is stopped first.
        /// </summary>
        public void Timing(float totalTime,Action onFinish)
        {
            if (_timingRoutine != null)
            {
                StopCoroutine(_timingRoutine);
                JalmeDex.Ex.fmod_stop("s2_timeWarning");
            }
            Show();
            _onFinishTiming = onFinish;
            // The end time is absolute in Time.time, which is scaled time, so the countdown stalls
            // while the time scale is near zero.
            _overTime = Time.time + totalTime;
            _totalTime = totalTime;
            _timingRoutine = StartCoroutine(DoTiming());
        }

        Coroutine _timingRoutine;

        IEnumerator DoTiming()
        {
            int lastLefTime = -100;
            txtAni.SetBool("warning",false);
            txtAni.Play("idle");
            bool beginWarning = false;
            while (true)
            {
                float lefTime = _overTime - Time.time;
                if(lefTime <= 0) break;
                // Lerp clamps its factor, so the speed stays at 1 above 10 seconds left and rises
                // to maxWarningSpeed at zero; with 5 seconds left it is Lerp(10, 1, 0.5) = 5.5.
                float remainPct = lefTime / 10;
                float warningSpeed = Mathf.Lerp(maxWarningSpeed, 1, remainPct);
                 
                txtAni.SetFloat("warningSpeed",warningSpeed);
                int itime = (int) lefTime;
                // The text changes only when the truncated second changes; the -100 start value
                // forces the first update.
                if (lastLefTime != itime)
                {
                    lastLefTime = itime;
                    int minute = itime / 60;
                    int second = itime - minute * 60;
                    String value;
                    if (minute > 0)
                    {
                        // For 75.4 seconds left: itime is 75, minute 1, second 15, shown as
                        // "1:15s"; seconds are not zero-padded.
                        value = minute + ":" + second + "s";
                    }
                    else
                    {
                        value = second + "s";
                    }

                    timeTxt.text = value;
                    if (itime <= 10)
                    {
                        txtAni.SetBool("warning",true);
                        // beginWarning is local to this run, so each Timing call can start the
                        // sound once.
                        if (!beginWarning)
                        {
                            beginWarning = true;   
                            JalmeDex.Ex.fmod_play("s2_timeWarning", "event:/other/dungeon_countDown_heartBeat", default(Vector3), null);
                        }

                    }
                }

                yield return null;
            }
            // The bar stays visible after the callback; hiding it is left to the caller.
            JalmeDex.Ex.fmod_stop("s2_timeWarning");
            timeTxt.text = "0s";
            _onFinishTiming?.Invoke();
        }
    }
}
