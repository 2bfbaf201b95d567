/*
 * One game server entry: the id, a location string, two alias strings, the area number, the name,
 * the status, a weight and a number string.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class ServerEntity
    {
        public int id;
        public string address;
        public string cnAlias;
        public string enAlias;
        public int areaNum;
        public string serverName;
        public int status;
        public float weight;
        public string serverNum;
    }
}
