/*
 * Defines the player's own saved Season7 record and its helpers. Several lists are bounded
 * histories: their adders skip duplicates and drop from the front, keeping the last 3 or 5
 * entries. SetOldRank keeps 10 ranks in MyIntDictionary, a pair of parallel lists used as a
 * serializable map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Season7
{
    [Serializable]
    public class S7GangBuffEntity
    {
        public int index;
        /// <summary>
        /// Compared with DateUtil.GetTimeStamp of the game clock; S7BuffListener removes the entry
        /// once this time is reached.
        /// </summary>
        public long expiredTime;
    }
    [Serializable]
    public class S7AttackBattleEntity
    {
        public int gangId;
        public int battleId;
        public int activityId;
    }

    /// <summary>
    /// Keys and values sit at the same index in two lists, and lookups are linear IndexOf scans.
    /// Code that edits keys or values directly must remove from both at once, as SetOldRank does.
    /// </summary>
    [Serializable]
    public class MyIntDictionary
    {
        [SerializeField] private List<string> _keys = new List<string>();

        public List<string> keys
        {
            get { return _keys; }
        }

        [SerializeField] private List<int> _values = new List<int>();
        public List<int> values
        {
            get { return _values; }
        }

        public int Count => _keys.Count;

        public bool ContainsKey(string key)
        {
            return _keys.Contains(key);
        }

        /// <summary>
        /// A missing key returns defaultValue, which is 0 unless given.
        /// </summary>
        public int GetValue(string key, int defaultValue = 0)
        {
            int index = _keys.IndexOf(key);
            if (index < 0)
            {
                return defaultValue;
            }
            return _values[index];
        }

        /// <summary>
        /// Updates in place when the key exists; otherwise appends a new pair at the end, so
        /// insertion order runs oldest first.
        /// </summary>
        public void SetValue(string key, int value)
        {
            int index = _keys.IndexOf(key);
            if (index < 0)
            {
                _keys.Add(key);
                _values.Add(value);
            }
            else
            {
                _values[index] = value;
            }
        }
    }

    [Serializable]
    public class S7SelfEntity
    {
        // 不用保存到服务端的属性
        public int gangId;
        public int memberId;
        public DInt battleCount;
        public int nowBattleInfoId;

        public List<S7AttackBattleEntity> joinAttackBattles = new List<S7AttackBattleEntity>();

        public List<int> attackBattles = new List<int>();

        public List<int> joinedBattles = new List<int>();

        public List<int> showResultBattles = new List<int>();
        
        public MyIntDictionary oldRankMap = new MyIntDictionary();

        /// <summary>
        /// Each entry pairs an S7Config gang buff index with its expiry time.
        /// </summary>
        public List<S7GangBuffEntity> gangBuffs = new List<S7GangBuffEntity>(); // 战舰连接的buffs

        public List<int> joinedActivities = new List<int>(); // 上过战舰远征的？

        public List<int> rewardActivities = new List<int>(); // 奖励过的活动ID

        public int bpStarTotal;

        public int attackGangWin;
        public bool showChatWindow = false;
        public int oldGangId;

        public List<Vector2Int> s6RefreshPoints = new List<Vector2Int>();

        public List<string> guides = new List<string>();
        /// <summary>
        /// When guides are skipped globally, the key is recorded as complete as a side effect and
        /// true is returned.
        /// </summary>
        public bool isGuideComplete(string key)
        {
            if (JalmeDex.Game_SaveLoad.isSkipGuide)
            {
                setGuideComplete(key);
                return true;
                
            }
            
            return guides.Contains(key);
        }
        public void setGuideComplete(string key)
        {
            if (!guides.Contains(key))
            {
                guides.Add(key);
            }
        }

        // 记录去战舰沙漠
        public void AddAttackBattle(int gangId, int battleId, int activityId)
        {
            // An entry counts as a duplicate only when the gang, battle and activity ids all
            // match.
            foreach (var attackBattleEntity in joinAttackBattles)
            {
                if (attackBattleEntity.gangId == gangId && attackBattleEntity.battleId == battleId &&
                    attackBattleEntity.activityId == activityId)
                {
                    return;
                }
            }

            var info = new S7AttackBattleEntity();
            info.gangId = gangId;
            info.battleId = battleId;
            info.activityId = activityId;
            joinAttackBattles.Add(info);
            // Keeps the newest 5 entries: a sixth add drops the entry at index 0.
            while (joinAttackBattles.Count > 5)
            {
                joinAttackBattles.RemoveAt(0);
            }
        }

        /// <summary>
        /// Matches gang and battle only and ignores the activity; HasJoinAttackByActivityId instead
        /// ignores the battle.
        /// </summary>
        public bool HasJoinAttackByBattleId(int gangId,int battleId)
        {
            foreach (var attackBattleEntity in joinAttackBattles)
            {
                if (attackBattleEntity.gangId == gangId && attackBattleEntity.battleId == battleId)
                {
                    return true;
                }
            }

            return false;
        }
        
        public bool HasJoinAttackByActivityId(int gangId,int activityId)
        {
               foreach (var attackBattleEntity in joinAttackBattles)
                   {
                       if (attackBattleEntity.gangId == gangId && attackBattleEntity.activityId == activityId)
                       {
                           return true;
                       }
                   }
       
                   return false;
        }
        
        
       
        /// <summary>
        /// Keeps the last 3 battle ids; a duplicate id leaves the order unchanged.
        /// </summary>
        public void AddJoinedBattle(int battleId)
        {
            if (!joinedBattles.Contains(battleId))
            {
                joinedBattles.Add(battleId);
                while (joinedBattles.Count > 3)
                {
                    joinedBattles.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// Trims to the newest 3 without adding anything, for a list that already holds more.
        /// </summary>
        public void CheckJoinedBattles()
        {
            while (joinedBattles.Count > 3)
            {
                joinedBattles.RemoveAt(0);
            }
        }
        
        /// <summary>
        /// Follows the same pattern with a cap of 3; AddRewardActivity and AddShowResultBattle
        /// below cap at 5.
        /// </summary>
        public void AddJoinedActivity(int id)
        {
            if (joinedActivities.Contains(id))
            {
                return;
            }
       
            joinedActivities.Add(id);
            while (joinedActivities.Count > 3)
            {
                joinedActivities.RemoveAt(0);
            }
        }
        
        public void AddRewardActivity(int id)
        {
            if (rewardActivities.Contains(id))
            {
                return;
            }
       
            rewardActivities.Add(id);
            while (rewardActivities.Count > 5)
            {
                rewardActivities.RemoveAt(0);
            }
        }


        public void AddShowResultBattle(int battleId)
        {
            if (showResultBattles.Contains(battleId))
            {
                return;
            }

            showResultBattles.Add(battleId);
            while (showResultBattles.Count > 5)
            {
                showResultBattles.RemoveAt(0);
            }
        }
        

        // 获取战舰buff
        public S7GangBuffEntity GetGangBuff(int index)
        {
            // Returns the first buff with that config index, or null; expired entries are not
            // filtered here.
            foreach (var buff in gangBuffs)
            {
                if (buff.index == index)
                {
                    return buff;
                }
            }

            return null;
        }
        
        // 记录上一次的战舰排名
        public void SetOldRank(string battleId, int rank)
        {
            // Stores the rank, then evicts the oldest pairs while more than 10 remain.
            oldRankMap.SetValue(battleId,rank);
            while(oldRankMap.Count > 10)
            {
                // The entry just written is spared: if it sits at index 0, the pair at index 1
                // goes instead. Example: with 11 pairs and the new key appended last, index 0 is
                // removed; if battleId was updated at index 0, index 1 is removed.
                if (oldRankMap.keys[0] != battleId)
                {
                    oldRankMap.keys.RemoveAt(0);
                    oldRankMap.values.RemoveAt(0);
                }
                else
                {
                    oldRankMap.keys.RemoveAt(1);
                    oldRankMap.values.RemoveAt(1);
                }
            }
        }
    }
}
