/*
 * Runs the timed objective behind a trial tower. The abstract base keeps the owning tower and,
 * when stopped, ends every coroutine on its object. The continue-kill handler runs a per-frame
 * coroutine that counts monster deaths raised through the level's monster creator and drops the
 * count to zero when no kill comes within a short window. When time runs out or the target is met,
 * it unsubscribes and reports true or false through the callback. Init must run before BeginTask,
 * and StopTask ends the run early without calling the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using JalmeDex;
using CommonCode;
using DG.Tweening;
using Season2;

namespace SCTrial
{

    public abstract class ASCTrialTaskHandler : MonoBehaviour
    {
        protected SCTrialTower _tower;
        /// <summary>
        /// Implementations report the result through onFinish; the continue-kill handler passes
        /// true when the kill target was reached and false otherwise.
        /// </summary>
        public abstract void BeginTask(Action<bool> onFinish);

        public virtual void Init(SCTrialTower tower)
        {
            this._tower = tower;
        }

        public virtual void StopTask()
        {
            this.StopAllCoroutines();
        }

        public virtual void OnPlayerRelive()
        {

        }
    }

    public class SCTrialContinueKillTaskHandler : ASCTrialTaskHandler
    {
        private Action<bool> _onFinishTask;

        public int nowKillCount { get; private set; }
        public int needKillCount { get; private set; }
        public float taskLeftTime { get; private set; }

        public override void BeginTask(Action<bool> onFinish)
        {
            _onFinishTask = onFinish;
            StartCoroutine(ListenBattle());
        }

        public override void StopTask()
        {
            base.StopTask();
            var sclv = Game_Level.rwInst as Game_Level_SC_Trial;
            sclv.monCreator.onMonDieEvent -= ContinueOnMonDie;
        }

        private float _continueCheckTime;
        private void ContinueOnMonDie(Game_Role mon, bool isSpecial)
        {
            // The count is capped at the target: with a target of 10, an eleventh kill leaves it
            // at 10. Every kill refills the streak window to 3 seconds.
            nowKillCount = Mathf.Min(++this.nowKillCount, needKillCount);
            _continueCheckTime = 3f;
            AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(nowKillCount.ToString(), needKillCount.ToString());
        }



        private System.Collections.IEnumerator ListenBattle()
        {
            var sctLv = Game_Level.rwInst as Game_Level_SC_Trial;
            nowKillCount = 0;
            needKillCount = SingletonConfig<SCTrialConfig>.instance.taskSet.continueKill.GetNeedKillCount(sctLv.floor);
            taskLeftTime = SingletonConfig<SCTrialConfig>.instance.taskSet.continueKill.time;
            AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskLeftTime(taskLeftTime);
            AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(nowKillCount.ToString(), needKillCount.ToString());
            // Removing before adding keeps a single subscription if the task is started again on
            // the same handler.
            sctLv.monCreator.onMonDieEvent -= ContinueOnMonDie;
            sctLv.monCreator.onMonDieEvent += ContinueOnMonDie;
            _continueCheckTime = 1.5f;
            while (true)
            {
                // Time is checked before the target. If the last kill lands on the frame time
                // expires, the loop still breaks, and the comparison after the loop still reports
                // success.
                taskLeftTime -= Time.deltaTime; if (taskLeftTime <= 0f)
                {
                    taskLeftTime = 0;
                    break;
                }
                else
                {
                    AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskLeftTime(taskLeftTime);
                }

                if (nowKillCount >= needKillCount)
                {
                    break;
                }

                _continueCheckTime -= Time.deltaTime;
                // Once the window is spent, this branch runs every frame, zeroing the count, until
                // a kill refills the window.
                if (_continueCheckTime <= 0)
                {
                    nowKillCount = 0;
                    AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(nowKillCount.ToString(), needKillCount.ToString());
                }
                yield return null;
            }

            yield return null;
            sctLv.monCreator.onMonDieEvent -= ContinueOnMonDie;
            if (nowKillCount < needKillCount)
            {
                _onFinishTask?.Invoke(false);
            }
            else
            {
                _onFinishTask?.Invoke(true);
            }
        }
    }
}
