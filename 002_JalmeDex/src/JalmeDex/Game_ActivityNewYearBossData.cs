/*
 * Holds each player's per-boss results for the New Year boss event: a reward count and a best
 * score for each boss, in a list indexed by boss position. Getters return 0 for indexes past the
 * end of the list. Setters first grow the list with default entries up to the index, so bosses can
 * be written in any order. Game_ActivityNewYearCfg saves and loads this class with Unity's
 * JsonUtility.
 */
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex{
    [System.Serializable]
    public class Game_ActivityNewYearBossData{
        public DInt rewardCount;
        public long bestScore;
    }
    [System.Serializable]
    public class Game_ActivityNewYearData{
        /// <summary>
        /// SerializeField lets JsonUtility include this private list when saving and loading.
        /// </summary>
        [SerializeField]
        private List<Game_ActivityNewYearBossData> _bossData = new List<Game_ActivityNewYearBossData>();
        public int GetBossRewardCount(int bossIndex){
            if(bossIndex < _bossData.Count){
                // rewardCount is a DInt and is converted explicitly to int.
                return (int)(_bossData[bossIndex].rewardCount);
            }
            return 0;
        }
        public void SetBossRewardCount(int bossIndex, int count){
            // Example: with two entries, setting index 4 first appends entries 2, 3 and 4 with
            // default values.
            if(_bossData.Count <= bossIndex){
                for (int i = _bossData.Count; i <= bossIndex; i++)
                {
                    _bossData.Add(new Game_ActivityNewYearBossData());
                }
            }
            _bossData[bossIndex].rewardCount = count;
        }
        public void SetBossBestScore(int bossIndex, long score){
            // Grows the list the same way as SetBossRewardCount, so either setter can create a
            // boss's entry.
            if(_bossData.Count <= bossIndex){
                for (int i = _bossData.Count; i <= bossIndex; i++)
                {
                    _bossData.Add(new Game_ActivityNewYearBossData());
                }
            }
            _bossData[bossIndex].bestScore = score;
        }
        public long GetBossBestScore(int bossIndex){
            if(bossIndex < _bossData.Count){
                return _bossData[bossIndex].bestScore;
            }
            return 0;
        }
    }
}
