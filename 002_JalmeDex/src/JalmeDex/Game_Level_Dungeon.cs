/*
 * Serializable settings for a dungeon combo mode: time limit, points per kill, target score,
 * expiry and combo-count score multipliers.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using JsonFx.Json;
using FENNERA;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using Rewired;
using UnityEngine.UI;


namespace JalmeDex
{
    [Serializable]
    public class DunComboMulData
    {
        public int count = 0;
        public int mul = 0;
    }
    [Serializable]
    public class DunComboData
    {
        public string type;
        public int totalTime = 60;
        public int scorePerMon = 1;
        public int needScore = 100;
        public int expiredTime = 5;

        /// <summary>
        /// 根据当前连击数获取倍率
        /// </summary>
        /// <param name="comboCount"></param>
        /// <returns></returns>
        public int GetMul(int comboCount)
        {
            int mul = 1;
            // Scans from the end and takes the first entry with count at most comboCount, so
            // entries need ascending counts; with (5,2),(10,3), combo 7 gives 2 and combo 3 gives
            // 1.
            for (int i = scoreMuls.Count - 1; i >= 0; i--)
            {
                DunComboMulData data = scoreMuls[i];
                if (comboCount >= data.count)
                {
                    return data.mul;                    
                }
            }
            return mul;
        }

        public List<DunComboMulData> scoreMuls = new List<DunComboMulData>();        
    }
}
