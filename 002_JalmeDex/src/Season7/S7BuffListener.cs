/*
 * Applies the player's saved gang buffs to the player role, both when a level adds its buffs and
 * again when the Season7 canvas hides. Each pass drops expired entries from the saved list and
 * skips buffs whose level range excludes the role level. The remaining buffs are added again with
 * their remaining time.
 */
using Season2;
using JalmeDex;
using System;
using CommonCode;
using UnityEngine;

namespace Season7
{
    // 监听buff加持，改为事件触发
    public class S7BuffListener : ABaseS7Listener
    {
        private static bool _inited = false;
        
        public static void Init()
        {
            // Guards against repeated Init calls, so the two handlers are subscribed only once;
            // otherwise every extra call would add another subscription. ban reads false in the
            // base, so both subscriptions are made on the first call.
            if(_inited) 
                return;
            _inited = true;
            if (ban)
            {
                return;
            }
            JalmeDex.Game_Level.onAddLevelBuffEvent += AddRoleLevelBuff;
            S7Canvas.OnHideCanvasEvent += OnHideS7Canvas;
        }

        private static void OnHideS7Canvas()
        {
            // Reapplies only while rIsInLevel holds; the player can still be null, hence the check
            // below.
            if (Game_Level.rIsInLevel)
            {
                var role = Game_Level.rwInst.rPlayer;
                if (role != null)
                {
                    AddRoleLevelBuff(role);
                }
            }
        }

        // 角色登录后加战舰buff
        private static void AddRoleLevelBuff(Game_Role role)
        {
            if (ban)
            {
                return;
            }
            // Nothing is applied when there is no level instance or while in the arena, nor for
            // dead roles or for roles other than the level's player.
            if (Game_Level.rwInst == null || Check.isInArena())
            {
                return;
            }

            if (role == null || role.rIsAlive == false)
            {
                return;
            }

            var player = Game_Level.rwInst.rPlayer;
            if (role != player)
            {
                return;
            }

            if (S7Data.Data.HasGang() == false || S7Data.Data.self.gangBuffs.Count == 0)
            {
                return;
            }

            long nowTick = DateUtil.GetTimeStamp(JalmeDex.Game_SaveLoad.rDateNow);
            
            // Walks backwards, so RemoveAt on an expired entry doesn't shift entries that are
            // still to be visited.
            for (int i = S7Data.Data.self.gangBuffs.Count - 1; i >= 0; i--)
            {
                var buffInfo = S7Data.Data.self.gangBuffs[i];
                if (buffInfo.expiredTime <= nowTick)
                {
                    S7Data.Data.self.gangBuffs.RemoveAt(i);
                    continue;
                }

                var buffConfig = SingletonConfig<S7Config>.instance.GetGangBuff(buffInfo.index);
                if (buffConfig.buff != null && buffConfig.buff is S7RoleBuff)
                {
                    var roleBuff = (S7RoleBuff)buffConfig.buff;
                    // Both range ends are inclusive: with range (0, 50), levels 0 to 50 pass and
                    // level 51 is skipped.
                    if (roleBuff.roleLvRange.x > JalmeDex.Game_SaveLoad.rwRoleLv
                        || roleBuff.roleLvRange.y < JalmeDex.Game_SaveLoad.rwRoleLv)
                    {
                        continue;
                    }

                    GameObject buffGo = roleBuff.reBuff.loaded;
                    if (buffGo != null && buffGo.GetComponent<Game_RoleBuff>() != null)
                    {
                        role.delBuff(buffGo.name);
                        var buff = role.addBuff(buffGo, role);

                        // Converts the millisecond gap to seconds: an expiry 90000 past now gives
                        // 90.
                        Single buffTime = (buffInfo.expiredTime - nowTick) / 1000f;
                        buff.wTimeLeft = buffTime;
                    }
                }
            }
        }
    }
}
