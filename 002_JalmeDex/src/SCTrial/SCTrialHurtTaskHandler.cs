/*
 * Runs a damage task for one trial floor. BeginTask keeps the finish callback and starts a
 * coroutine that reads the required damage and time limit for the level's floor from
 * SCTrialConfig. While the coroutine runs, the static hit event feeds OnHitCallBack, which adds
 * damage dealt by team_0 casters and refreshes the task UI. The loop ends on timeout or when the
 * target is reached; after one more frame it unsubscribes and reports success by comparing totals.
 * StopTask also unsubscribes, so an early stop leaves no handler on the static event.
 */
using JalmeDex;
using System;
using System.Collections;
using UnityEngine;

namespace SCTrial
{
    public class SCTrialHurtTaskHandler : ASCTrialTaskHandler
    {
        public long nowHurtValue { get; private set; }
        public long needHurtValue { get; private set; }          //过关需要的总伤害
        public float taskLeftTime { get; private set; }          //任务剩余时间

        private Action<bool> _onFinishTask;

        public override void BeginTask(Action<bool> onFinish)
        {
            _onFinishTask = onFinish;
            StartCoroutine(ListenBattle());
        }

        public override void StopTask()
        {
            base.StopTask();
            var battle = Game_Level.rwInst as Game_Level_SC_Trial;
            Game_Event._onHitCallBack -= OnHitCallBack;
        }


        private void OnHitCallBack(Game_Role caster, Game_Role target, float oriDamage)
        {
            if (caster.gameObject.layer == JalmeDex.Ex.toInt(JalmeDex.eLayer.team_0))
            {
                // Damage is added by magnitude and truncated to a whole number, so -12.7 adds 12.
                nowHurtValue += (long)Mathf.Abs(oriDamage);
                Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(CommonCode.Ex.toKMBStr(nowHurtValue), CommonCode.Ex.toKMBStr(needHurtValue));
            }
        }
        IEnumerator ListenBattle()
        {
            Game_Level_SC_Trial battle = Game_Level.rwInst as Game_Level_SC_Trial;
            nowHurtValue = 0;
            needHurtValue = SingletonConfig<SCTrialConfig>.instance.taskSet.hurt.GetNeedHurtValue(battle.floor);
            taskLeftTime = SingletonConfig<SCTrialConfig>.instance.taskSet.hurt.time;

            //init task ui
            Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskLeftTime(taskLeftTime);
            Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(CommonCode.Ex.toKMBStr(nowHurtValue), CommonCode.Ex.toKMBStr(needHurtValue));
            // Removing before adding keeps a single subscription if the coroutine is started
            // again.
            Game_Event._onHitCallBack -= OnHitCallBack;
            Game_Event._onHitCallBack += OnHitCallBack;
            float time = SingletonConfig<SCTrialConfig>.instance.taskSet.hurt.time;
            while (true)
            {
                taskLeftTime -= Time.deltaTime;
                if (taskLeftTime <= 0)
                {
                    taskLeftTime = 0;
                    break;
                }
                Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskLeftTime(taskLeftTime);
                // Timeout is checked before the target, but the result is decided after the loop
                // by comparing totals. So reaching the target on the final frame still counts as
                // success.
                if (nowHurtValue >= needHurtValue)
                {
                    break;
                }
                yield return null;
            }
            // Hits during this extra frame still count, because the handler is only removed after
            // it.
            yield return null;

            Game_Event._onHitCallBack -= OnHitCallBack;
            if (nowHurtValue < needHurtValue)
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
