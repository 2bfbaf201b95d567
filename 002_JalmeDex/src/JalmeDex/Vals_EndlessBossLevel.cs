/*
 * Describes the boss floors of endless mode as _levelGroups ranges paired by index with
 * _bossLevels entries. Boss data, card needs, icons and exclusive drops are keyed by a group's y
 * value, while isBossLevel and getLevel use y - 1. Parse fills Data_EndlessBossLevel from
 * json_EndlessBossLevel.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace JalmeDex
{
    [System.Serializable]
    public class Vals_EndlessBossLevel
    {
        /// <summary>
        /// Must stay in step with _bossLevels: entry i of one belongs with entry i of the other.
        /// Only y is read. Example: with group (1,10) at index 0, getBossLevel(10) returns
        /// _bossLevels[0], while isBossLevel(9) is true and getLevel(9) returns
        /// _bossLevels[0]._levelData.
        /// </summary>
        public Vector2Int[] _levelGroups;
        public Data_EndlessBossLevel[] _bossLevels;

        public void loadBossLevels()
        {
        }

        public Data_EndlessBossLevel getBossLevel(int level)
        {
            for (int i = 0; i < _levelGroups.Length; i++)
            {
                if (level == _levelGroups[i].y)
                {
                    return _bossLevels[i];
                }
            }

            return null;
        }

        public bool isBossLevel(int level)
        {
            foreach (var data in _levelGroups)
            {
                if (level == data.y - 1)
                {
                    return true;
                }
            }

            return false;
        }

        public Data_Level getLevel(int level)
        {
            for (int i = 0; i < _levelGroups.Length; i++)
            {
                if (level == _levelGroups[i].y - 1)
                {
                    return _bossLevels[i]._levelData;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first entry of _needBossCards, or 3 after logging an error when no config
        /// matches the level.
        /// </summary>
        public int getNeeds(int level)
        {
            var data = getBossLevel(level);
            if (data == null)
            {
                CommonCode.Ex.logError($"未找到对应boss关卡配置：{level}");
                return 3;
            }

            return data._needBossCards[0];
        }

        /// <summary>
        /// Returns null after logging an error when no config matches; getExclusiveDrop below
        /// follows the same rule.
        /// </summary>
        public Sprite getIcon(int level)
        {
            var data = getBossLevel(level);
            if (data == null)
            {
                CommonCode.Ex.logError($"未找到对应boss关卡配置：{level}");
                return null;
            }

            return data._icon;
        }

        public string getExclusiveDrop(int level)
        {
            var data = getBossLevel(level);
            if (data == null)
            {
                CommonCode.Ex.logError($"未找到对应boss关卡配置：{level}");
                return null;
            }

            return data._exclusiveDropLoot;
        }
    }

    public class json_EndlessBossLevel
    {
        public Json_Level _levelData;
        public int[] _needBossCards;
        public string _iconName;
        public string _exclusiveDropLoot = string.Empty;
    }

    [System.Serializable]
    public class Data_EndlessBossLevel
    {
        [HideInInspector]
        public string _id;
        public Data_Level _levelData;

        // 需要的boss卡数量
        public ObscuredInt[] _needBossCards;

        public Sprite _icon;

        // 额外的boss关奖励loot id
        public string _exclusiveDropLoot = string.Empty;

        public Data_EndlessBossLevel()
        {
        }

        public Data_EndlessBossLevel(json_EndlessBossLevel jsonData)
        {
            Parse(jsonData);
        }

        /// <summary>
        /// The id is copied from the parsed level data, and each card count is converted into an
        /// ObscuredInt one by one.
        /// </summary>
        public void Parse(json_EndlessBossLevel jsonData)
        {
            _levelData = new Data_Level(jsonData._levelData);
            _id = _levelData._id;
            _exclusiveDropLoot = jsonData._exclusiveDropLoot;
            _needBossCards = new ObscuredInt[jsonData._needBossCards.Length];
            for (int i = 0; i < jsonData._needBossCards.Length; i++)
            {
                _needBossCards[i] = jsonData._needBossCards[i];
            }
        }
    }
}
