/*
 * One gang request message: the gang's ids and name, the player's name and level, an invite name,
 * and a byte-sized operation type.
 */
using UnityEngine;
using JsonFx.Json;
using System;

namespace DataNet
{
    [System.Serializable]
    public class GangOptMsgEntity
    {
        public int id;
        public string createTime;
        public int gangId;
        public string gangName;
        public string globlId;
        public string gameUserName;
        public int playerLv;
        public string invitName;
        public byte optType;
    }
}
