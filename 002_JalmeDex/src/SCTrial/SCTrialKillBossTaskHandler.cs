/*
 * Runs a boss-kill task. The coroutine reads the required kill count and time limit for the floor,
 * spawns a boss through the level, switches the battle UI to boss mode and turns off the level's
 * progress listening. Each frame it counts down, and it spawns a new boss whenever the current one
 * is gone or dead while kills are still needed. When time runs out or enough bosses die, it
 * reports the result and waits for the last boss to stop being alive. Only then does it restore
 * the normal UI and progress listening.
 */
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace SCTrial
{
    public class SCTrialKillBossTaskHandler : ASCTrialTaskHandler
    {
        public int nowKillCount { get; private set; }
        public int needKillCount { get; private set; }          //过关需要击杀的boss个数
        public float taskLeftTime { get; private set; }          //任务剩余时间

        private Action<bool> _onFinishTask;
        private Game_Role _boss;

        public override void BeginTask(Action<bool> onFinish)
        {
            _onFinishTask = onFinish;
            StartCoroutine(ListenBattle());
        }

        public override void StopTask()
        {
            base.StopTask();
            var battle = Game_Level.rwInst as Game_Level_SC_Trial;
        }

        /// <summary>
        /// Counts a death only for the boss currently held in _boss, and only while the target is
        /// unmet, so the count never passes needKillCount.
        /// </summary>
        private void OnBossDie(Game_Role mon)
        {
            if (nowKillCount >= needKillCount)
            {
                return;
            }
            if (this._boss == null)
            {
                return;
            }
            if (this._boss != mon)
            {
                return;
            }
            ++nowKillCount;
            Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(nowKillCount.ToString(), needKillCount.ToString());
        }
        IEnumerator ListenBattle()
        {
            Game_Level_SC_Trial sctLv = Game_Level.rwInst as Game_Level_SC_Trial;
            nowKillCount = 0;
            needKillCount = SingletonConfig<SCTrialConfig>.instance.taskSet.killBoss.GetNeedKillCount(sctLv.floor);
            taskLeftTime = SingletonConfig<SCTrialConfig>.instance.taskSet.killBoss.time;

            //init task ui
            Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskLeftTime(taskLeftTime);
            Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(nowKillCount.ToString(), needKillCount.ToString());
            float time = SingletonConfig<SCTrialConfig>.instance.taskSet.killBoss.time;
            _boss = sctLv.CreateOneBoss();
            // The handler reads the _boss field when the death fires, not the value at
            // subscription time. Each replacement boss gets its own handler below.
            _boss.rEvtManager._onDead += (Game_Role caster, Game_RoleSkill skill) => { OnBossDie(_boss); };

            Season2.AComCanvas<SCTrialBattleUI>.instance.ShowAsBoss();
            sctLv.SetListenProgress(false);
            while (true)
            {
                taskLeftTime -= Time.deltaTime;
                if (taskLeftTime <= 0)
                {
                    taskLeftTime = 0;
                    break;
                }
                Season2.AComCanvas<SCTrialBattleUI>.instance.ShowAsBoss();
                Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskLeftTime(taskLeftTime);
                if (nowKillCount >= needKillCount)
                {
                    break;
                }
                // The boss is replaced as soon as it is null or no longer alive; the death itself
                // is counted by the boss's handler, not here.
                if (_boss == null || (!_boss.rIsAlive && nowKillCount < needKillCount))
                {
                    _boss = sctLv.CreateOneBoss();
                    _boss.rEvtManager._onDead += (Game_Role caster, Game_RoleSkill skill) => { OnBossDie(_boss); };
                }
                yield return null;
            }
            yield return null;
            if (nowKillCount < needKillCount)
            {
                _onFinishTask?.Invoke(false);
            }
            else
            {
                _onFinishTask?.Invoke(true);
            }
            // If time ran out with the boss still alive, the UI stays in boss mode and progress
            // listening stays off until that boss dies.
            while (_boss != null && _boss.rIsAlive)//boss击杀表现时，不要回收boss
            {
                yield return null;
            }
            Season2.AComCanvas<SCTrialBattleUI>.instance.ShowAsNormal();
            sctLv.SetListenProgress(true);
        }
    }
}
