/*
 * In-battle overlay that attaches itself under the battle UI and fills it. It shows one role
 * marker per slot, with the finished ones marked, and formats the remaining time as mm:ss. For the
 * last five seconds it plays a matching sound and Spine animation. Leaving a training battle exits
 * at once; otherwise game time is nearly stopped while a confirm box is open. Hiding destroys the
 * object and clears the shared instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using Season2;
using CommonCode;
using JalmeDex;
using Ex = JalmeDex.Ex;
namespace Season7
{
    [Path("Canvas_S7/S7BattleUI",true, true)]
    public class S7BattleUI : AComCanvas<S7BattleUI>
    {
        [NonSerialized]
        public Canvas canvas;
        public Text leftTimeTxt;
        public SkeletonAnimation countDownSkAni;
        public S7BattleUIRole rolePre;
        List<S7BattleUIRole> _roles = new List<S7BattleUIRole>();
        void Start()
        {
            canvas = transform.GetComponentInParent<Canvas>();
            countDownSkAni.gameObject.SetActive(false);
            rolePre.gameObject.SetActive(false);
        }
        /// <summary>
        /// Grows the marker pool to totalCount by cloning the hidden template and never shrinks it;
        /// markers beyond totalCount are deactivated instead. For example, with finishCount 2,
        /// totalCount 4 and 5 pooled markers, markers 0–1 show finished, 2–3 show unfinished and 4
        /// is hidden.
        /// </summary>
        public void ShowFinished(int finishCount, int totalCount)
        {
            for (int i = _roles.Count; i < totalCount; i++)
            {
                S7BattleUIRole role = GameObject.Instantiate(rolePre, rolePre.transform.parent);
                _roles.Add(role);
            }
            for (int i = 0; i < _roles.Count; i++)
            {
                if (i < totalCount)
                {
                    _roles[i].gameObject.SetActive(true);
                    if (i < finishCount)
                    {
                        _roles[i].Show(true);
                    }
                    else
                    {
                        _roles[i].Show(false);
                    }
                }
                else
                {
                    _roles[i].gameObject.SetActive(false);
                }
            }
        }
        public void Show()
        {
            this.gameObject.SetActive(true);
        }
        /// <summary>
        /// Checks the backing field directly, so nothing happens when no overlay exists.
        /// </summary>
        public static void HideIfNotNull()
        {
            if (S7BattleUI._instance != null)
            {
                GameObject.Destroy(S7BattleUI._instance.gameObject);
                S7BattleUI._instance = null;
            }
        }
        /// <summary>
        /// Re-parents the overlay under the battle UI and resets its local transform. The two edge
        /// calls zero the offsets, and anchors 0..1 then stretch the rect over the whole parent.
        /// </summary>
        protected override void onInit()
        {
            transform.SetParent(Ui_Battle.Inst.transform);
            transform.localScale = Vector3.one;
            transform.localPosition = Vector3.zero;
            transform.localRotation = Quaternion.identity;
            RectTransform r = transform as RectTransform;
            r.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0, 0);
            r.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, 0, 0);
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
        }
        public void Exit()
        {
            // The cast assumes the current level is the season-7 level.
            Game_Level_S7 s7Lv = (Game_Level_S7)Game_Level.rwInst;
            if (s7Lv.isTrain)
            {
                Hide();
                s7Lv.ManualExit();
                return;
            }
            // Game time is slowed almost to a stop while the dialog is open, and both buttons set
            // it back to 1 first.
            Time.timeScale = 0.0001f;
            Game_ExFunc.popMsgBox("hint", Ex.local("s7_exitBattleSure"), "ok", false, delegate ()
            {
                Time.timeScale = 1f;
                Hide();
                s7Lv.ManualExit();
            }, delegate ()
            {
                Time.timeScale = 1f;
            }, 0, TextAnchor.UpperLeft, 1, null, false);
        }
        private void OnDestroy()
        {

        }
        /// <summary>
        /// 隐藏UI
        /// </summary>
        public void Hide()
        {
            // The shared instance is cleared before the destroy so HideIfNotNull does not act on a
            // destroyed object.
            S7BattleUI._instance = null;
            GameObject.Destroy(this.gameObject);
        }
        public void SetLeftTime(float leftTime)
        {
            // Whole minutes and seconds, two digits each: 125.7 seconds gives 02:05, and zero or
            // negative gives 00:00.
            if (leftTime > 0)
            {
                TimeSpan timeSpan = TimeSpan.FromSeconds(leftTime);
                leftTimeTxt.text = string.Format("{0:#00}:{1:#00}", (int)timeSpan.TotalMinutes, timeSpan.Seconds);
            }
            else
            {
                leftTimeTxt.text = "00:00";
            }
            // The cast truncates, so any value from 1.0 up to just under 6.0 triggers the
            // countdown. Repeated calls within the same second replay that second's sound and
            // animation.
            if ((int)leftTime > 0 && (int)leftTime < 6)
            {
                DoCountDown((int)leftTime);
            }
        }
        /// <summary>
        /// Plays the sound cue for the number, then shows the Spine object and plays the animation
        /// named after the number. The object is hidden again when that animation completes.
        /// </summary>
        private void DoCountDown(int leftTime)
        {
            switch (leftTime)
            {
                case 5:
                    Ex.fmod_play("", Vals_Audio.Inst["onEndTime_5"]);
                    break;
                case 4:
                    Ex.fmod_play("", Vals_Audio.Inst["onEndTime_4"]);
                    break;
                case 3:
                    Ex.fmod_play("", Vals_Audio.Inst["onEndTime_3"]);
                    break;
                case 2:
                    Ex.fmod_play("", Vals_Audio.Inst["onEndTime_2"]);
                    break;
                case 1:
                    Ex.fmod_play("", Vals_Audio.Inst["onEndTime_1"]);
                    break;
                default:
                    break;
            }
            Ex_GameObject.to(countDownSkAni.gameObject, true);
            countDownSkAni.state.SetAnimation(0, leftTime.ToString(), false).Complete += delegate (Spine.TrackEntry e)
            {
                Ex_GameObject.to(countDownSkAni.gameObject, false);
            };
        }
    }
}
