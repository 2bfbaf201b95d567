/*
 * One gang member log entry: the operation type, the member name and the date.
 */
using UnityEngine;
using JsonFx.Json;

namespace DataNet
{
    [System.Serializable]
    public class GangMemberUpLogEntity
    {
        public GangUpLogType opType;
        public string userGameName;
        public string opDate;
    }
}
