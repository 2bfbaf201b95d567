using System;
using CommonCode;
using JalmeDex;
using UnityEngine;

namespace Season3
{
    /// <summary>
    /// One group of void levels: the endless level pools give the level for an index, and the
    /// season's own rules give the rooms, monster waves and ticket drops of that group.
    /// </summary>
    [Serializable]
    public class S3MapDataLevel : Data_Level_Endless
    {
        [Header("每层房间数量范围")]
        public Vector2Int _roomCount = new Vector2Int(3, 5);
        public RandRefPack _eventRoomList = new RandRefPack();
        [Header("每波怪物数量")]
        public int _monNumPerWave = 5;
        [Header("每波间隔,超出后取最后一个")]
        public float[] _monWaveIntervals = new float[] { 10f };
        [Header("门票掉落种类权重 0:普通 1:低层BOSS 2:中层BOSS")]
        public float[] _ticketWeights = new float[] { 1f, 0f, 0f };
        [Header("门票掉落数量权重 下标+1为数量")]
        public float[] _ticketCountWeights = new float[] { 1f };
    }
}
