/*
 * A club map payload: the club id, the raw data, a check token and an expiry time string.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class S4MapDataEntity
    {
        public int clubId;
        public string data;
        /// <summary>
        /// 地图校验
        /// </summary>
        public string token;
        public string expiredTime;

    }
}
