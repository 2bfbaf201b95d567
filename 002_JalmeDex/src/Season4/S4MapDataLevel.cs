/*
 * Turns the JSON-loaded form of a map area's level into its runtime form. S4JsonMapDataLevel holds
 * the raw level data, a comma list of boss room names and raw reset entries. S4MapDataLevel's
 * constructor wraps the level data, turns the names into asset references through ParseRooms and
 * parses each reset entry. GetMonResetDatas then looks up reset properties by role type.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace Season4
{
    /// <summary>
    /// The normal battle level of one map area.
    /// </summary>
    [Serializable]
    public class S4MapDataLevel
    {
        public int _area;
        public RefGameObject[] _bossRooms;
        public Data_Level _levelData;
        public List<EndlessMonResetData> _monResetDatas = new List<EndlessMonResetData>();

        public S4MapDataLevel(S4JsonMapDataLevel jsonLevel)
        {
            _levelData = new Data_Level(jsonLevel._levelData);
            _area = jsonLevel._area;
            _bossRooms = S4JsonMapDataLevel.ParseRooms(jsonLevel._bossRooms);
            // A missing list in the JSON leaves _monResetDatas empty rather than null.
            if (jsonLevel._monResetDatas != null)
            {
                for (int i = 0; i < jsonLevel._monResetDatas.Count; ++i)
                {
                    _monResetDatas.Add(jsonLevel._monResetDatas[i].Parse());
                }
            }
        }

        /// <summary>
        /// Returns the first reset entry for the role type, or null when none match.
        /// </summary>
        public Game_Role_Property[] GetMonResetDatas(eRoleType type)
        {
            // Entries are checked in list order, so a later entry with the same role type is never
            // returned.
            foreach (var resetData in _monResetDatas)
            {
                if (resetData._roleType == type)
                {
                    return resetData._restDatas;
                }
            }

            return null;
        }
    }

    [Serializable]
    public class S4JsonMapDataLevel
    {
        public int _area;
        public string _bossRooms;
        public Json_Level _levelData;
        public List<JsonEndlessMonResetData> _monResetDatas = new List<JsonEndlessMonResetData>();

        /// <summary>
        /// "a, b,c" gives the rooms pfb/map/a, pfb/map/b and pfb/map/c; an empty string gives none.
        /// </summary>
        public static RefGameObject[] ParseRooms(string rooms)
        {
            // Null or empty gives null, not an empty array, so _bossRooms can be null.
            if (string.IsNullOrEmpty(rooms))
            {
                return null;
            }
            // Only outer whitespace and one space after each comma are removed; otherwise the
            // names are used as they stand.
            var nameStrs = rooms.Trim().Replace(", ", ",").Split(',');
            var re = new RefGameObject[nameStrs.Length];
            for (int i = 0; i < nameStrs.Length; ++i)
            {
                var refObj = new RefGameObject();
                refObj.rwAssetPath = $"pfb/map/{nameStrs[i]}";
                re[i] = refObj;
            }
            return re;
        }
    }
}
