/*
 * The state of one stronghold in a gang battle: status, fight time as a long, attack and star
 * counts, extra data and its defense setups.
 */
using UnityEngine;
using System.Collections.Generic;
namespace DataNet
{
    [System.Serializable]
    public class GangStrongholdData
    {
        public int id;
        public int status;
        public string globalId;
        public long fightTime;//战斗时间
        public int limitNum;//攻击次数
        public int starNum;//星数
        public string otherData;
        //堡垒防守数据
        public List<GangFightDefenseData> defenseData;
    }
}
