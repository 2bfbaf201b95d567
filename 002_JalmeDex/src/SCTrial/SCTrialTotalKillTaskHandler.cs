/*
 * Runs a total-kill task. The coroutine reads the required kill count and time limit for the
 * floor, subscribes one handler to both the monster and boss death events of the level's monster
 * creator, and applies the configured task buffs. Each frame it counts down until time runs out or
 * the target is met. It then waits one frame, unsubscribes, reports success by comparing totals
 * and removes the buffs. StopTask undoes the subscriptions and buffs on an early stop, and
 * OnPlayerRelive applies the buffs again.
 */
using JalmeDex;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SCTrial
{
    public class SCTrialTotalKillTaskHandler : ASCTrialTaskHandler
    {
        public int nowKillCount { get; private set; }
        public int needKillCount { get; private set; }          //过关需要击杀的怪物个数
        public float taskLeftTime { get; private set; }          //任务剩余时间

        private Action<bool> _onFinishTask;

        public override void BeginTask(Action<bool> onFinish)
        {
            _onFinishTask = onFinish;
            StartCoroutine(ListenBattle());
        }

        /// <summary>
        /// AddPlayerBuff removes each buff by name before adding it, so it can run again here on
        /// relive.
        /// </summary>
        public override void OnPlayerRelive()
        {
            AddPlayerBuff();
        }
        public override void StopTask()
        {
            base.StopTask();
            var battle = Game_Level.rwInst as Game_Level_SC_Trial;
            battle.monCreator.onMonDieEvent -= OnMonDie;
            battle.monCreator.onBossDieEvent -= OnMonDie;
            RemovePlayerBuff();
        }

        /// <summary>
        /// Each monster or boss death counts once, capped at needKillCount. The UI is refreshed on
        /// every death, even after the cap is reached.
        /// </summary>
        private void OnMonDie(Game_Role mon, bool isSpecial)
        {
            if (nowKillCount < needKillCount)
            {
                ++nowKillCount;
            }
            Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(nowKillCount.ToString(), needKillCount.ToString());
        }
        IEnumerator ListenBattle()
        {
            Game_Level_SC_Trial sctLv = Game_Level.rwInst as Game_Level_SC_Trial;

            nowKillCount = 0;
            needKillCount = SingletonConfig<SCTrialConfig>.instance.taskSet.totalKill.GetNeedKillCount(sctLv.floor);
            taskLeftTime = SingletonConfig<SCTrialConfig>.instance.taskSet.totalKill.time;

            //init task ui
            Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskLeftTime(taskLeftTime);
            Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskValue(nowKillCount.ToString(), needKillCount.ToString());
            // Each event is unsubscribed before subscribing, so a restarted coroutine keeps one
            // handler per event.
            sctLv.monCreator.onMonDieEvent -= OnMonDie;
            sctLv.monCreator.onMonDieEvent += OnMonDie;
            sctLv.monCreator.onBossDieEvent -= OnMonDie;
            sctLv.monCreator.onBossDieEvent += OnMonDie;
            float time = SingletonConfig<SCTrialConfig>.instance.taskSet.totalKill.time;
            AddPlayerBuff();
            while (true)
            {
                taskLeftTime -= Time.deltaTime;
                if (taskLeftTime <= 0)
                {
                    taskLeftTime = 0;
                    break;
                }
                Season2.AComCanvas<SCTrialBattleUI>.instance.taskUI.ShowTaskLeftTime(taskLeftTime);
                if (nowKillCount >= needKillCount)
                {
                    break;
                }
                yield return null;
            }
            // Deaths during this extra frame still count, because the handlers are removed only
            // after it.
            yield return null;
            sctLv.monCreator.onMonDieEvent -= OnMonDie;
            sctLv.monCreator.onBossDieEvent -= OnMonDie;

            if (nowKillCount < needKillCount)
            {
                _onFinishTask?.Invoke(false);
            }
            else
            {
                _onFinishTask?.Invoke(true);
            }
            RemovePlayerBuff();
        }

        /// <summary>
        /// For each configured buff whose asset is loaded, applies it to the player and to every
        /// non-null, living team_0 role; objects that are not loaded are skipped. A Game_RoleBuff
        /// is removed by name and then added again, with the role as its own source. Any other
        /// object is treated as a passive or special skill. First comes the one-argument
        /// SetPassiveOrSPSkill call, the same one RemovePlayerBuff uses to take it off, and then
        /// the two-argument call sets it using the object's name.
        /// </summary>
        private void AddPlayerBuff()
        {
            foreach (var r in SingletonConfig<SCTrialConfig>.instance.taskSet.totalKill.buffs)
            {
                var obj = r.loaded;
                if (obj == null)
                {
                    continue;
                }
                var plr = Game_Level.rwInst.rPlayer;
                if (obj.GetComponent<Game_RoleBuff>() != null)
                {
                    plr.delBuff(obj.name);
                    plr.addBuff(obj, plr);

                    var plrs = GameRolesManager.rTeam_0;
                    foreach (var p in plrs)
                    {
                        if (p != null && p.rIsAlive)
                        {
                            p.delBuff(obj.name);
                            p.addBuff(obj, p);
                        }
                    }
                }
                else
                {
                    var objName = obj.name;
                    plr.SetPassiveOrSPSkill(objName);
                    plr.SetPassiveOrSPSkill(objName, objName);
                    var plrs = GameRolesManager.rTeam_0;
                    foreach (var p in plrs)
                    {
                        if (p != null && p.rIsAlive)
                        {
                            p.SetPassiveOrSPSkill(objName);
                            p.SetPassiveOrSPSkill(objName, objName);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors AddPlayerBuff: buffs are removed by name, and skill objects are cleared with the
        /// one-argument SetPassiveOrSPSkill call. This applies to the player and to living team_0
        /// roles; dead team members are skipped.
        /// </summary>
        private void RemovePlayerBuff()
        {
            foreach (var r in SingletonConfig<SCTrialConfig>.instance.taskSet.totalKill.buffs)
            {
                var obj = r.loaded;
                if (obj == null)
                {
                    continue;
                }
                var plr = Game_Level.rwInst.rPlayer;
                if (obj.GetComponent<Game_RoleBuff>() != null)
                {
                    plr.delBuff(obj.name);

                    var plrs = GameRolesManager.rTeam_0;
                    foreach (var p in plrs)
                    {
                        if (p != null && p.rIsAlive)
                        {
                            p.delBuff(obj.name);
                        }
                    }
                }
                else
                {
                    var objName = obj.name;
                    plr.SetPassiveOrSPSkill(objName);
                    var plrs = GameRolesManager.rTeam_0;
                    foreach (var p in plrs)
                    {
                        if (p != null && p.rIsAlive)
                        {
                            p.SetPassiveOrSPSkill(objName);
                        }
                    }
                }
            }
        }
    }
}
