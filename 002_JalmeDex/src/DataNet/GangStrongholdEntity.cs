/*
 * Links a gang and a gang battle to one stronghold number and the stronghold data records under
 * it.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace DataNet
{
    [System.Serializable]
    public class GangStrongholdEntity
    {
        public int id;
        public int gangBattleId;//帮战Id
        public int gangId;//帮会Id
        public int strongholdNum;//堡垒标识
        //堡垒数据
        public List<GangStrongholdData> strongholdData;
    }
}
