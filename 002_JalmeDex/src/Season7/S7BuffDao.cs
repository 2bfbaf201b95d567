/*
 * Computes gang-buff bonuses for other game systems from the player's stored gang buffs in S7Data,
 * using S7Config to map each stored entry's index to its configured buff. Each public method asks
 * GetValidGangBuff for one buff type and turns it into a bonus amount, a reduction or a flag. When
 * no live buff of that type exists, the result is zero or false. Lookups also change data: expired
 * entries of the requested type are removed from the stored list as they are met, so querying a
 * bonus can change player data.
 */
using System;
using System.Dynamic;
using CommonCode;
using DataNet;
using Season2;
using JalmeDex;
using UnityEngine;

namespace Season7
{
    public class S7BuffDao
    {
        /// <summary>
        /// Scans the stored buffs from the end, so RemoveAt never shifts an entry that is still to
        /// be visited. Entries whose config is missing, or whose buff is of another type, are
        /// skipped and kept. Matching entries whose expiry timestamp has been reached are removed,
        /// and the first live match found is returned. Returns null when no match is live.
        /// </summary>
        private static T GetValidGangBuff<T>() where T : AS7GangBuff
        {
            for (int i = S7Data.Data.self.gangBuffs.Count - 1; i >= 0; i--)
            {
                var entity = S7Data.Data.self.gangBuffs[i];
                var domain = S7Config.instance.GetGangBuff(entity.index);
                if (domain != null && domain.buff != null && domain.buff is T)
                {
                    var now = DateUtil.GetTimeStamp(Game_SaveLoad.rDateNow);
                    if (entity.expiredTime <= now)
                    {
                        S7Data.Data.self.gangBuffs.RemoveAt(i);
                    }
                    else
                    {
                        return (T)domain.buff;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns only the extra experience, not the total: with addRate 0.2 and exp 50 the result
        /// is 10, and without the buff it is 0.
        /// </summary>
        public static float GetDropExp(float exp)
        {
            var buff = GetValidGangBuff<S7DropExpBuff>();
            if (buff != null)
            {
                return buff.addRate * exp;
            }

            return 0;
        }

        /// <summary>
        /// The int cast truncates the product, so addRate 0.5 with count 3 gives 1.
        /// </summary>
        public static int GetDailyDungeonShard(int count)
        {
            var buff = GetValidGangBuff<S7DailyDungeonShardBuff>();
            if (buff != null)
            {
                return (int)(buff.addRate * count);
            }
            return 0;
        }
        
        public static int GetOffLineDungeonShard(int value)
        {
            var buff = GetValidGangBuff<S7OffLineDungeonShardBuff>();
            if (buff != null)
            {
                return (int)(buff.addRate * value);
            }
            return 0;
        }
        
        public static int GetOffLineGold(int value)
        {
            var buff = GetValidGangBuff<S7OffLineGoldBuff>();
            if (buff != null)
            {
                return (int)(buff.addRate * value);
            }
            return 0;
        }
        public static bool CanFreeRefreshGhost()
        {
            var buff = GetValidGangBuff<S7GhostRefreshBuff>();
            if (buff != null)
            {
                return true;
            }
            return false;
        }
        public static int GetDungeonDropAdd()
        {
            var buff = GetValidGangBuff<S7DungeonDropAddBuff>();
            if (buff != null)
            {
                return buff.addCount;
            }
            return 0;
        }
        /// <summary>
        /// Empty and Village map points never get the reduction, whether or not the buff is active.
        /// </summary>
        public static int GetS4PhyCostMinus(Season4.MapPointType pointType)
        {
            if (pointType != Season4.MapPointType.Empty
                && pointType != Season4.MapPointType.Village)
            {
                var buff = GetValidGangBuff<S7S4PhyCostMinusBuff>();
                if (buff != null)
                {
                    return buff.minusPhy;
                }
            }
            return 0;
        }
        public static float GetS4PhyRpsMinus()
        {
            var buff = GetValidGangBuff<S7S4PhyRpsBuff>();
            if (buff != null)
            {
                return buff.minusTime;
            }
            return 0f;
        }
        /// <summary>
        /// A position already recorded in s6RefreshPoints is refused before the buff is checked, so
        /// it stays refused even while the buff is live.
        /// </summary>
        public static bool CanFreeRefreshS6Affix(Vector2Int pos)
        {
            if (S7Data.Data.self.s6RefreshPoints.Contains(pos))
            {
                return false;
            }
            var buff = GetValidGangBuff<S7S6FreeRefreshAffixBuff>();
            if (buff != null)
            {
                return true;
            }
            return false;
        }
        public static int GetS6OreCountAdd(int count)
        {
            var buff = GetValidGangBuff<S7S6OreCountAddBuff>();
            if (buff != null)
            {
                return (int)((buff.addRate * count));
            }
            return 0;
        }
        
        /// <summary>
        /// Only bosses whose configured layer is 1 or lower get extra tickets; GetS3BossItemDropAdd
        /// below has no such layer check.
        /// </summary>
        public static int GetS3BossTicketDropAdd(string bossName)
        {
            var lv = SingletonConfig<Season3.Season3BattleConfig>.instance.GetBossDataLevel(bossName);
            if (lv._layer > 1)
            {
                return 0;
            }
            var buff = GetValidGangBuff<S7S3BossTicketDropAddBuff>();
            if (buff != null)
            {
                return buff.addCount;
            }
            return 0;
        }
        
        public static int GetS3BossItemDropAdd(string bossName)
        {
            var buff = GetValidGangBuff<S7S3BossItemDropAddBuff>();
            if (buff != null)
            {
                return buff.addCount;
            }
            return 0;
        }
        
    }
}
