/*
 * Runs the rewarded-ad timers and the ad buffs on the player and its summons. A single coroutine
 * polls a list of Func<bool> callbacks every 0.05 real seconds and drops each one when it returns
 * true, throws, or is null, then stops itself when the list is empty. CheckRoleBuff is one such
 * callback: while in a level it re-applies or removes the three addRoleBuff types from their saved
 * buff data, and it strips all of them in arena or S7 battles. dailyReset clears saved data for
 * placements that have a daily limit.
 */
using CommonCode;
using JalmeDex.Ads;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex.Ads
{
    /// <summary>
    /// Ads are only active on the GooglePlay and IOS versions; StartAdsRoleBuff checks this before
    /// starting any buff polling.
    /// </summary>
    public class SG_AdsManager : Singleton<SG_AdsManager>
    {
        /// <summary>
        /// 广告功能是否开启(其他版本不开启) 
        /// </summary>
        public bool _isEnable => (Vals.Inst._versionType._curVersion == versionType.GooglePlay || Vals.Inst._versionType._curVersion == versionType.IOS);

        /// <summary>
        /// 广告冷却刷新列表
        /// </summary>
        private List<Func<bool>> _rewardedAdHandleList = new List<Func<bool>>();

        /// <summary>
        /// 添加广告冷却刷新
        /// </summary>
        /// <param name="onRefresh"></param>
        public void AddRewardedAdCd(Func<bool> onRefresh)
        {
            // Delegates are compared by target and method, so registering the same method on the
            // same object again, such as CheckRoleBuff on every AddRoleBuff, does not add a second
            // entry.
            if (!_rewardedAdHandleList.Contains(onRefresh))
                _rewardedAdHandleList.Add(onRefresh);
            // The field is null whenever no poll is running, so this starts at most one coroutine;
            // the coroutine clears the field when it ends so a later add starts a new one.
            if (_coRewardedAdCdTimer == null)
            {
                _coRewardedAdCdTimer = coRewardedAdCdTimer();
                Glb.startCo(_coRewardedAdCdTimer);
            }
        }
        /// <summary>
        /// 移除广告冷却刷新 
        /// </summary>
        /// <param name="onRefresh">委托</param>
        public void RemoveRewardedAdCd(Func<bool> onRefresh)
        {
            if (_rewardedAdHandleList.Contains(onRefresh))
                _rewardedAdHandleList.Remove(onRefresh);
        }
        /// <summary>
        /// 广告冷却刷新
        /// </summary>
        IEnumerator _coRewardedAdCdTimer;
        private IEnumerator coRewardedAdCdTimer()
        {
            // The list is checked before every wait, so all callbacks run once on the first step
            // and the loop ends as soon as the list empties.
            while (_rewardedAdHandleList.Count > 0)
            {
                var i = 0;
                // An index loop instead of foreach, because callbacks may add entries while
                // running (CheckRoleBuff can reach AddRewardedAdCd) and removals shift later items
                // down.
                while (i < _rewardedAdHandleList.Count)
                {
                    try
                    {
                        // True means the callback is finished; the index is not advanced, since
                        // RemoveAt moves the next item into slot i.
                        if (_rewardedAdHandleList[i] == null || _rewardedAdHandleList[i]())
                        {
                            _rewardedAdHandleList.RemoveAt(i);
                            continue;
                        }
                        i++;
                    }
                    catch
                    {
                        // A throwing callback is dropped; again i is not advanced, so the item
                        // that moves into slot i is visited next.
                        _rewardedAdHandleList.RemoveAt(i);
                    }
                }
                // Realtime wait, so the countdown still ticks when Time.timeScale is changed.
                yield return new WaitForSecondsRealtime(0.05f);
            }
            // Clearing the handle lets AddRewardedAdCd know it must start a new coroutine.
            _coRewardedAdCdTimer = null;
        }

        /// <summary>
        /// 给玩家添加效果
        /// </summary>
        public void AddRoleBuff(SG_RewardedAdInfo info)
        {
            // Without a running level or player there is nothing to buff, and no poll is
            // registered either.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null)
                return;

            Game_Role_PropMod[] modData, overlapData;
            info.GetBuffPropMod(out modData, out overlapData);

            // The type comes from the info's own _type string, and the saved level for that type
            // sets how many layers initADBuff applies.
            var type = Ex.toEnum<eAdsRewardedIdType>(info._type);
            var saveData = Game_SaveLoad.GetRewardedAdBuffData(type);
            var roleBuff = SingletonConfig<SG_AdsConfig>.instance.GetRoleBuff(type);
            if (roleBuff == null)
                return;
            // The player gets the buff every time this runs; summons below are skipped when they
            // already carry it.
            Game_ExFunc.initADBuff(Game_Level.rwInst.rPlayer, roleBuff, modData, overlapData, saveData._lv);
            //召唤物
            foreach (var role in GameRolesManager.rTeam_0)
            {
                if (role == null)
                    continue;
                if (!role.rIsAlive)
                    continue;
                if (role.hasBuff(roleBuff.rResName))
                    continue;
                // Only living summon roles in team 0 get the buff; other team members are left
                // alone.
                if (role.rMisc._roleType == eRoleType.summon)
                {
                    Game_ExFunc.initADBuff(role, roleBuff, modData, overlapData, saveData._lv);
                }
            }

            // Starts polling CheckRoleBuff so the buff is removed when its saved duration runs
            // out.
            AddRewardedAdCd(CheckRoleBuff);
        }
        /// <summary>
        /// 移除玩家效果
        /// </summary>
        public void RemoveRoleBuff(eAdsRewardedIdType type)
        {
            var roleBuff = SingletonConfig<SG_AdsConfig>.instance.GetRoleBuff(type);
            if (roleBuff == null)
                return;
            // Removes by the prefab's resource name, so it clears whatever instance carries that
            // name.
            Game_Level.rwInst.rPlayer.delBuff(roleBuff.rResName);
            //召唤物
            foreach (var role in GameRolesManager.rTeam_0)
            {
                if (role == null)
                    continue;
                if (!role.rIsAlive)
                    continue;
                if (!role.hasBuff(roleBuff.rResName))
                    continue;
                if (role.rMisc._roleType == eRoleType.summon)
                {
                    role.delBuff(roleBuff.rResName);
                }
            }
        }

        /// <summary>
        /// 添加广告到召唤物
        /// </summary>
        /// <param name="summon"></param>
        public void AddSummonBuff(Game_Role summon)
        {
            if (summon == null || (!summon.rIsAlive))
                return;
            // Each of the three types is applied only if its saved buff is still active.
            AddSummonBuff(summon, eAdsRewardedIdType.addRoleBuff1);
            AddSummonBuff(summon, eAdsRewardedIdType.addRoleBuff2);
            AddSummonBuff(summon, eAdsRewardedIdType.addRoleBuff3);
        }
        private void AddSummonBuff(Game_Role summon, eAdsRewardedIdType type)
        {
            var info = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(type);
            var saveData = Game_SaveLoad.GetRewardedAdBuffData(type);
            Game_Role_PropMod[] modData, overlapData;
            info.GetBuffPropMod(out modData, out overlapData);
            // The config _value is passed as the buff duration in seconds; an expired or disabled
            // buff is not applied.
            if (!saveData.isExistBuff(info._value))
                return;
            var roleBuff = SingletonConfig<SG_AdsConfig>.instance.GetRoleBuff(type);
            if (roleBuff == null)
                return;
            Game_ExFunc.initADBuff(summon, roleBuff, modData, overlapData, saveData._lv);
        }

        /// <summary>
        /// Makes the strip-all branch run once per stay in an arena or S7 battle; it resets as soon
        /// as a check happens outside them.
        /// </summary>
        bool _isDelAllRoleBuff = false;
        /// <summary>
        /// 检测广告是否开启 更新广告
        /// </summary>
        public bool CheckRoleBuff()
        {
            // Returning false keeps this callback in the poll list, so it waits for a level to
            // exist.
            if (Game_Level.rwInst == null || Game_Level.rwInst.rPlayer == null)
                return false;
            //副本没广告buff
            if (Check.isInArena() || Check.isS7Battle)
            {
                if (_isDelAllRoleBuff == false)
                {
                    // Strips all three buffs from the player and living summons once; the callback
                    // keeps polling so they come back after leaving.
                    RemoveRoleBuff(eAdsRewardedIdType.addRoleBuff1);
                    RemoveRoleBuff(eAdsRewardedIdType.addRoleBuff2);
                    RemoveRoleBuff(eAdsRewardedIdType.addRoleBuff3);
                    _isDelAllRoleBuff = true;
                }
                return false;
            }
            _isDelAllRoleBuff = false;
            // The checks short-circuit: once one type is found active, the later types are not
            // visited on that tick.
            bool isClosed = false;
            if (!isClosed && isExistRoleBuff(eAdsRewardedIdType.addRoleBuff1))
            {
                isClosed = true;
            }
            if (!isClosed && isExistRoleBuff(eAdsRewardedIdType.addRoleBuff2))
            {
                isClosed = true;
            }
            if (!isClosed && isExistRoleBuff(eAdsRewardedIdType.addRoleBuff3))
            {
                isClosed = true;
            }
            // Returns true, which drops this callback from the poll list, only when no buff type
            // was found active.
            return !isClosed;
        }

        /// <summary>
        /// 激励广告数据是否还存在
        /// </summary>
        public bool isExistRoleBuff(eAdsRewardedIdType type)
        {
            // Has side effects as well as answering: an active buff missing from the player is
            // re-applied, and an expired one is removed from the player and summons.
            var info = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(type);
            // E.g. saved start time T and _value 1800 keep the buff active until T plus 1800
            // seconds of server time.
            if (Game_SaveLoad.GetRewardedAdBuffData(type).isExistBuff(info._value))
            {
                var roleBuff = SingletonConfig<SG_AdsConfig>.instance.GetRoleBuff(type);
                if (roleBuff != null && !Game_Level.rwInst.rPlayer.hasBuff(roleBuff.rResName))
                {
                    AddRoleBuff(info);
                }
                return true;
            }
            else
            {
                RemoveRoleBuff(type);
                return false;
            }
        }

        /// <summary>
        /// 开始奖励广告玩家buff更新
        /// </summary>
        public void StartAdsRoleBuff()
        {
            // Registers CheckRoleBuff, which re-applies any still-active buffs to the newly
            // created player on its first poll.
            if (_isEnable)
            {
                //1.新游戏关卡重新生成玩家对象 监听玩家广告数据变化 更新玩家属性 
                AddRewardedAdCd(CheckRoleBuff);
            }
        }

        /// <summary>
        /// 每天重置
        /// </summary>
        public void dailyReset()
        {
            // Sets the saved ads-gem refresh hint flag on each daily reset.
            Game_SaveLoad.rwAdsGemRefreshHint = true;

            // Walks every enum value, including types with no config entry, which are skipped.
            foreach (eAdsRewardedIdType type in Enum.GetValues(typeof(eAdsRewardedIdType)))
            {
                var info = SingletonConfig<SG_AdsConfig>.instance.GetRewardedAdConfig(type);
                if (info != null)
                {
                    //每天的使用次数 重置
                    if (info._daysCount > 0)
                    {
                        Game_SaveLoad.DelRewardedAdData(type);
                    }
                }
            }
        }
    }
}
