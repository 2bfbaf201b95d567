/*
 * Holds the season 7 configuration as a ScriptableObject singleton, together with the serializable
 * types it is built from. S7ConfigData carries the runtime values. The Json classes mirror it
 * using strings and plain numbers, and JsonS7ConfigData.Parse converts one form into the other: it
 * splits comma lists, turns names into asset paths and loads gang buffs. S7Config and S7ConfigData
 * then answer lookups on that data: affix sets by wrapped index, gang buffs by index, rank rewards
 * by rank, and gang and player title levels from experience thresholds.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using Season2;
using JalmeDex;
using UnityEngine;

namespace Season7
{
    /// <summary>
    /// S7配置
    /// </summary>
    [ConfigPath("Config_S7/S7Config")]
    [CreateAssetMenu(fileName = "S7Config", menuName = "Season/S7Config")]
    public class S7Config : SingletonConfig<S7Config>
    {
        /// <summary>
        /// 赛季版本号,或者赛季编号
        /// </summary>
        [Header("赛季版本号")] public int SeasonNum = 701;

        /// <summary>
        /// 和对手之间至少位置时，才刷新出，避免出现对手出现在自己身边的情况
        /// </summary>
        [Header("对手之间最小距离")] public float vsRoleDis = 10f;

        public SimulateAIType testAIType = SimulateAIType.Attack;
        public List<int> vsUserIds = new();
        public int testAffixIndex = 0;

        /// <summary>
        /// 规则及规则多语言
        /// </summary>
        [Header("规则多语言")] public List<string> ruleKeys = new()
        {
            "s7_rule_des1",
            "s7_rule_des2",
            "s7_rule_des3"
        };

        /// <summary>
        /// 奖励及多语言
        /// </summary>
        [Header("奖励多语言")] public List<string> rewardKeys = new()
        {
            "s7_reward_des1",
            "s7_reward_des2",
            "s7_reward_des3"
        };

        /// <summary>
        /// Runtime values that every lookup in this class reads.
        /// </summary>
        public S7ConfigData data = new();
        private DropStarIcon _dropStarIcon;

        /// <summary>
        /// Loaded on first access and cached in _dropStarIcon; if the load yields null, it is tried
        /// again on the next access.
        /// </summary>
        public DropStarIcon dropStarIcon
        {
            get
            {
                if (_dropStarIcon == null)
                {
                    _dropStarIcon = ResLoader.Load<DropStarIcon>("Pre_S7/dropStarIcon");
                }

                return _dropStarIcon;
            }
        }

        public DInt maxBattleCount
        {
            get { return data.maxBattleCount; }
        }

        /// <summary>
        /// The index wraps around the list, so with 3 sets index 7 gives set 1; an empty list or a
        /// negative index yields null.
        /// </summary>
        public S7DeffenseAffixDomain GetDefenseAffixSet(int index)
        {
            if (data.defenseAffixs.Count == 0 || index < 0)
            {
                return null;
            }

            index %= data.defenseAffixs.Count;
            return data.defenseAffixs[index];
        }


        /// <summary>
        /// Indices at or past the end of the list return null, which GetValidGangBuff treats as no
        /// buff.
        /// </summary>
        public S7GangBuffDomain GetGangBuff(int index)
        {
            if (index < data.gangBuffs.Count)
            {
                return data.gangBuffs[index];
            }

            return null;
        }

        /// <summary>
        /// Returns one plus the highest index whose threshold exp reaches, so the thresholds must
        /// ascend. With the default {0, 10, 20, 50}, exp 25 gives level 3, and exp below every
        /// threshold gives level 1.
        /// </summary>
        public int CalGangLv(long exp)
        {
            for (int i = data.gangLvExps.Length - 1; i >= 0; i--)
            {
                if (exp >= data.gangLvExps[i])
                {
                    return i + 1;
                }
            }

            return 1;
        }

        /// <summary>
        /// The level forms the localization key, so level 2 reads "s7UserTitle_2".
        /// </summary>
        public string GetUserTitle(long exp)
        {
            int lv = CalUserTitleLv(exp, out var _, out var _);
            return CommonCode.Ex.local("s7UserTitle_" + lv);
        }

        /// <summary>
        /// Unlike S7ConfigData.CalUserTitleLv, p here is progress within the current level only.
        /// With {0, 10, 20, 50} and exp 15 the result is level 2, nextLvExp 20 and p = 5 / 10 =
        /// 0.5. At the top level, nextLvExp is the last threshold and p stays 1. Below every
        /// threshold the result is level 1, with nextLvExp 0 and p 1.
        /// </summary>
        public int CalUserTitleLv(long exp, out long nextLvExp, out float p)
        {
            nextLvExp = 0;
            p = 1f;
            for (int i = data.userTitleExps.Length - 1; i >= 0; i--)
            {
                if (exp >= data.userTitleExps[i])
                {
                    if (i == data.userTitleExps.Length - 1)
                    {
                        nextLvExp = data.userTitleExps[i];
                    }
                    else
                    {
                        nextLvExp = data.userTitleExps[i + 1];
                        var dExp = exp - data.userTitleExps[i];
                        float dMaxExp = nextLvExp - data.userTitleExps[i];
                        // Two equal adjacent thresholds would give a zero span, so p is left at 1
                        // instead of dividing.
                        if (dMaxExp > 0)
                            p = dExp / dMaxExp;
                    }

                    return i + 1;
                }
            }

            return 1;
        }
        
    }

    [Serializable]
    public class S7ConfigData
    {
        public float time = 60f; //活动时长
        /// <summary>
        /// 每次进入活动可用的机会数
        /// </summary>
        public DInt maxBattleCount = 2;

        /// <summary>
        /// 公会经验，第一条表示Lv1需要达到的经验
        /// </summary>
        [Header("公会经验，第一条表示Lv1需要达到的经验")]
        public long[] gangLvExps = new long[] { 0, 10, 20, 50 };

        /// <summary>
        /// 玩家经验
        /// </summary>
        [Header("玩家经验,多语言key为s7UserTitle_1,最后的为对应的等级")]
        public long[] userTitleExps = new long[] { 0, 10, 20, 50 };

        /// <summary>
        /// 对手可以使用的buff
        /// </summary>
        [Header("对手buff,可以使用技能与buff")]
        public List<RefGameObject> vsBuffs = new List<RefGameObject>();

        /// <summary>
        /// 玩家可以使用的buff
        /// </summary>
        [Header("玩家buff,可以使用技能与buff")]
        public List<RefGameObject> playerBuffs = new List<RefGameObject>();

        /// <summary>
        /// 禁用的玩家天赋
        /// </summary>
        [Header("禁用玩家天赋")]
        public List<string> banPerks = new List<string>();

        /// <summary>
        /// Order matters: a stored gang buff refers to its entry by position in this list.
        /// </summary>
        [Header("只能是buff，不能是技能")] public List<S7GangBuffDomain> gangBuffs = new List<S7GangBuffDomain>();
        public List<S7DeffenseAffixDomain> defenseAffixs = new List<S7DeffenseAffixDomain>();
        public List<RefGameObject> maps = new List<RefGameObject>();

        /// <summary>
        /// 一大轮结束后，排名排名奖励
        /// </summary>
        [Header("一大轮结束后，排名奖励,排名第1开始")]
        public List<S7RankReward> rankRewards = new List<S7RankReward>();

        /// <summary>
        /// Walks from the end and returns the first entry whose rank is at or below the given rank,
        /// so entries must ascend by rank, and each entry covers ranks up to the next one. With
        /// ranks {1, 4, 11}, rank 6 gets the entry for 4; a rank below the first entry gets null.
        /// </summary>
        public S7RankReward GetRankReward(int rank)
        {
            for (int i = rankRewards.Count - 1; i >= 0; i--)
            {
                if (rank >= rankRewards[i].rank)
                {
                    return rankRewards[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Here p is progress across all levels, with each level taking an equal 1/length share.
        /// With {0, 10, 20, 50} and exp 15 the result is level 2 and nexLvExp 20. Then maxP = 0.25,
        /// dp = 5 / 10 * 0.25 = 0.125, and p = 0.25 + 0.125 = 0.375.
        /// </summary>
        public void CalGangLv(long exp, out int lv, out bool isMaxLv, out long nexLvExp, out float p)
        {
            lv = 1;
            int i = 0;
            for (i = gangLvExps.Length - 1; i >= 0; i--)
            {
                if (exp >= gangLvExps[i])
                {
                    lv = i + 1;
                    break;
                }
            }

            // lv equals the array length only once the last threshold is reached, where there is
            // no next level, so the level is reported as maximal with p 1.
            if (lv >= gangLvExps.Length)
            {
                isMaxLv = true;
                nexLvExp = gangLvExps[gangLvExps.Length - 1];
                p = 1f;
                return;
            }

            isMaxLv = false;
            nexLvExp = gangLvExps[lv];
            float maxP = 1f / gangLvExps.Length;
            float dExp = exp - gangLvExps[lv - 1];
            float dMaxExp = (nexLvExp + 0f - gangLvExps[lv - 1]);
            float dp = dExp / dMaxExp * maxP;
            p = maxP * (lv - 1) + dp;
        }


        /// <summary>
        /// Same calculation as CalGangLv but over userTitleExps, so p is overall progress rather
        /// than the in-level fraction that S7Config.CalUserTitleLv gives.
        /// </summary>
        public void CalUserTitleLv(long exp, out int lv, out bool isMaxLv, out long nexLvExp, out float p)
        {
            lv = 1;
            int i = 0;
            for (i = userTitleExps.Length - 1; i >= 0; i--)
            {
                if (exp >= userTitleExps[i])
                {
                    lv = i + 1;
                    break;
                }
            }

            if (lv >= userTitleExps.Length)
            {
                isMaxLv = true;
                nexLvExp = userTitleExps[userTitleExps.Length - 1];
                p = 1f;
                return;
            }

            isMaxLv = false;
            nexLvExp = userTitleExps[lv];
            float maxP = 1f / userTitleExps.Length;
            float dExp = exp - userTitleExps[lv - 1];
            float dMaxExp = (nexLvExp + 0f - userTitleExps[lv - 1]);
            float dp = dExp / dMaxExp * maxP;
            p = maxP * (lv - 1) + dp;
        }
    }

    [Serializable]
    public class S7RewardDomain
    {
        public S7RewardType type;
        public DInt count;
        /// <summary>
        /// Set only when type is Item, as JsonS7RankReward.Parse fills it.
        /// </summary>
        public RefGameObject item;
    }

    [Serializable]
    public class S7RankReward
    {
        public int rank;
        public List<S7RewardDomain> rewards = new();
    }

    [Serializable]
    public class S7DeffenseAffixDomain
    {
        public RefGameObject affix;
        public List<RefGameObject> maps = new List<RefGameObject>();
    }

    /// <summary>
    /// One gang buff that can be unlocked, with its level requirement, cost and duration.
    /// </summary>
    [Serializable]
    public class S7GangBuffDomain
    {
        /// <summary>
        /// 被解锁需要的公会等级，0表示可随便解锁
        /// </summary>
        public int unLockedLv;

        /// <summary>
        /// 解锁花费的公会经验
        /// </summary>
        public DInt cost;

        /// <summary>
        /// 持续时长
        /// </summary>
        public float time;

        /// <summary>
        /// GetValidGangBuff in S7BuffDao matches against the runtime type of this object.
        /// </summary>
        public AS7GangBuff buff;
    }

    [Serializable]
    public class JsonS7DeffenseAffixDomain
    {
        public string affix;
        public string maps;

        /// <summary>
        /// maps is a comma-separated list of map names, and each name becomes a pfb/map/ path;
        /// affix becomes a path under Affixes_S7/. Only paths are set here, and nothing is loaded.
        /// </summary>
        public S7DeffenseAffixDomain Parse()
        {
            var domain = new S7DeffenseAffixDomain();
            var affixPath = string.Format("Affixes_S7/{0}", affix);
            RefGameObject affixObj = new RefGameObject();
            affixObj.rwAssetPath = affixPath;
            domain.affix = affixObj;
            var mapNames = maps.Split(',');
            foreach (var mapName in mapNames)
            {
                var mapPath = string.Format("pfb/map/{0}", mapName);
                RefGameObject mapObj = new RefGameObject();
                mapObj.rwAssetPath = mapPath;
                domain.maps.Add(mapObj);
            }

            return domain;
        }
    }

    [Serializable]
    public class JsonS7GangBuffDomain
    {
        public int unLockedLv;
        public int cost;
        public float time;
        public string buff;

        /// <summary>
        /// Unlike the other Parse methods, this one loads the buff asset at once instead of storing
        /// a path; if the load yields null, GetValidGangBuff skips this entry.
        /// </summary>
        public S7GangBuffDomain Parase()
        {
            var domain = new S7GangBuffDomain()
            {
                unLockedLv = this.unLockedLv,
                cost = cost,
                time = time,
            };
            var path = string.Format("GangBuff_S7/{0}", buff);
            domain.buff = ResLoader.Load<AS7GangBuff>(path);
            return domain;
        }
    }

    [Serializable]
    public class JsonS7RankReward
    {
        public int rank;
        public List<string> rewards = new();

        /// <summary>
        /// Each reward string has the form "name,count". A name matching gold, gem, coin or score
        /// in any letter case picks that currency, and any other name becomes an item under
        /// pfb/item/ with its original case. "gem,50" gives Gem with count 50. A string without a
        /// numeric second part makes the parse throw.
        /// </summary>
        public S7RankReward Parse()
        {
            S7RankReward rankReward = new();
            rankReward.rank = rank;
            foreach (var rewardStr in rewards)
            {
                var rewardParams = rewardStr.Split(',');
                var reward = new S7RewardDomain();
                reward.count = int.Parse(rewardParams[1]);
                var lowStr = rewardParams[0].ToLower();
                if (lowStr == "gold")
                {
                    reward.type = S7RewardType.Gold;
                } else if (lowStr == "gem")
                {
                    reward.type = S7RewardType.Gem;
                } else if (lowStr == "coin")
                {
                    reward.type = S7RewardType.Coin;
                } else if (lowStr == "score")
                {
                    reward.type = S7RewardType.Score;
                } else
                {
                    reward.type = S7RewardType.Item;
                    var path = string.Format("pfb/item/{0}", rewardParams[0]);
                    RefGameObject item = new RefGameObject();
                    item.rwAssetPath = path;
                    reward.item = item;
                }

                rankReward.rewards.Add(reward);
            }

            return rankReward;
        }
    }

    [Serializable]
    public class JsonS7ConfigData
    {
        public float time = 60f; //活动时长
        public int maxBattleCount = 2;
        [Header("公会buff只能是GangBuff_S7目录下的s7buff预制")] public List<JsonS7GangBuffDomain> gangBuffs = new List<JsonS7GangBuffDomain>();
        public List<JsonS7DeffenseAffixDomain> defenseAffixs = new List<JsonS7DeffenseAffixDomain>();
        public List<JsonS7RankReward> rankRewards = new List<JsonS7RankReward>();
        public string gangLvExps;
        public string userTitleExps;
        public string vsBuffs;
        public string playerBuffs;
        public string banPerks;
        public string maps;

        /// <summary>
        /// Every comma list here except banPerks is split without a null check, so those fields
        /// must be set before calling this.
        /// </summary>
        public S7ConfigData Parse()
        {
            var data = new S7ConfigData();
            data.time = time;
            data.maxBattleCount = maxBattleCount;
            data.gangLvExps = ParseLongArray(gangLvExps);
            data.userTitleExps = ParseLongArray(userTitleExps);
            foreach (var gangBuffJson in gangBuffs)
            {
                data.gangBuffs.Add(gangBuffJson.Parase());
            }

            foreach (var affixJson in defenseAffixs)
            {
                data.defenseAffixs.Add(affixJson.Parse());
            }

            var mapNames = maps.Split(',');
            foreach (var mapName in mapNames)
            {
                var mapPath = string.Format("pfb/map/{0}", mapName);
                RefGameObject mapObj = new RefGameObject();
                mapObj.rwAssetPath = mapPath;
                data.maps.Add(mapObj);
            }

            var vsBuffNames = vsBuffs.Split(',');
            foreach (var buffName in vsBuffNames)
            {
                var buffPath = string.Format("pfb/buff/{0}", buffName);
                // Each name is probed under pfb/buff/ first; if nothing loads there, the
                // pfb/skill/ path is stored instead.
                var temp = ResLoader.Load<GameObject>(buffPath);
                if (temp == null)
                {
                    buffPath = string.Format("pfb/skill/{0}", buffName);
                }

                RefGameObject mapObj = new RefGameObject();
                mapObj.rwAssetPath = buffPath;
                data.vsBuffs.Add(mapObj);
            }

            var playerBuffNames = playerBuffs.Split(',');
            foreach (var buffName in playerBuffNames)
            {
                var buffPath = string.Format("pfb/buff/{0}", buffName);
                var temp = ResLoader.Load<GameObject>(buffPath);
                if (temp == null)
                {
                    buffPath = string.Format("pfb/skill/{0}", buffName);
                }

                RefGameObject mapObj = new RefGameObject();
                mapObj.rwAssetPath = buffPath;
                data.playerBuffs.Add(mapObj);
            }

            // banPerks is split only when it passes isNotNull; otherwise the ban list stays empty.
            if (banPerks.isNotNull())
            {
                var nameArr = banPerks.Split(',');
                data.banPerks.AddRange(nameArr);
            }
            foreach (var rankRewardJson in rankRewards)
            {
                data.rankRewards.Add(rankRewardJson.Parse());
            }

            return data;
        }

        /// <summary>
        /// "0,10,20,50" gives {0, 10, 20, 50}; any part that is not a valid long, including an
        /// empty one, makes long.Parse throw.
        /// </summary>
        private static long[] ParseLongArray(string str)
        {
            var arr = str.Split(',');
            var res = new long[arr.Length];
            for (int i = 0; i < arr.Length; i++)
            {
                res[i] = long.Parse(arr[i]);
            }

            return res;
        }
    }
}
