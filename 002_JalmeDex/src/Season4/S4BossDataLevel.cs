using System;
using CommonCode;
using JalmeDex;
using UnityEngine;
using Ex = CommonCode.Ex;

namespace Season4
{
    /// <summary>
    /// One boss level of a map area. _weights and _monCounts hold one column per point kind:
    /// 0 for villages and towers, 1 for forts, 2 for the rest.
    /// </summary>
    [Serializable]
    public class S4BossDataLevel
    {
        public int _area;
        public float[] _weights = new float[3];
        public int[] _monCounts = new int[0];
        public RefGameObject[] _bossRooms;
        public Data_Level _levelData;

        public S4BossDataLevel(S4JsonBossDataLevel jsonLevel)
        {
            _levelData = new Data_Level(jsonLevel._levelData);
            _area = jsonLevel._area;
            _bossRooms = S4JsonMapDataLevel.ParseRooms(jsonLevel._bossRooms);
            _weights = new float[3];
            if (!string.IsNullOrEmpty(jsonLevel._weights))
            {
                var strs = jsonLevel._weights.Split(',');
                for (int i = 0; i < strs.Length && i < _weights.Length; i++)
                {
                    _weights[i] = float.Parse(strs[i], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            if (!string.IsNullOrEmpty(jsonLevel._monCounts))
            {
                var strs = jsonLevel._monCounts.Split(',');
                _monCounts = new int[strs.Length];
                for (int i = 0; i < strs.Length; i++)
                {
                    _monCounts[i] = int.Parse(strs[i]);
                }
            }
        }

        public static int GetColumn(MapPointType pointType)
        {
            if (pointType == default(MapPointType) || pointType == MapPointType.Village || pointType == MapPointType.Tower)
            {
                return 0;
            }
            return pointType == MapPointType.Fort ? 1 : 2;
        }

        /// <summary>
        /// The monsters to kill on this point kind; without a count for the column the level's own
        /// monster number is used.
        /// </summary>
        public int GetMonCount(MapPointType pointType)
        {
            int column = GetColumn(pointType);
            if (_monCounts != null && column < _monCounts.Length)
            {
                return _monCounts[column];
            }
            return _levelData._monNum;
        }
    }

    [Serializable]
    public class S4JsonBossDataLevel
    {
        public int _area;
        public string _weights;
        public string _monCounts;
        public string _bossRooms;
        public Json_Level _levelData;
    }
}
