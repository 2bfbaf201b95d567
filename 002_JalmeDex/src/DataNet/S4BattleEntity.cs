/*
 * Battle state for a club map, plus a twin class that uses string keys to match JSON object keys.
 * Create converts the twin into the int-keyed battle entity.
 */
using UnityEngine;
using System.Collections.Generic;

namespace DataNet
{
    [System.Serializable]
    public class S4BattleEntity
    {
        public bool finished;
        //0:玩家1  1:玩家2
        public Dictionary<int,Dictionary<int,int>> userDatas = new Dictionary<int,Dictionary<int, int>>();//对战数据 
        public HashSet<int> markedPoints = new HashSet<int>();
    }

    //临时包容
    [System.Serializable]
    public class S4TempBattleEntity
    {
        public bool finished;
        public Dictionary<string,Dictionary<string, int>> userDatas = new Dictionary<string,Dictionary<string, int>>();
        public HashSet<int> markedPoints = new HashSet<int>();
        /// <summary>
        /// Each outer and inner key goes through int.Parse, so a non-numeric key throws
        /// FormatException. Keys such as "1" and "01" parse to the same int, and Add then throws
        /// ArgumentException. markedPoints is assigned by reference, so both objects share one set.
        /// </summary>
        public S4BattleEntity Create(){
            var tempRet = new S4BattleEntity();
            tempRet.finished = finished;
            tempRet.markedPoints = markedPoints;
            foreach (var c in userDatas)
            {
                int cKey = int.Parse( c.Key);
                Dictionary<int, int> temp2 = new Dictionary<int, int>();
                tempRet.userDatas.Add(cKey, temp2);
                foreach (var e in c.Value)
                {
                    int eKey = int.Parse(e.Key);
                    temp2.Add(eKey, e.Value);
                }
            }
            return tempRet;
        }
    }
}
