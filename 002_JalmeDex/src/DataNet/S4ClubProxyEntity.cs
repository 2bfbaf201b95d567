/*
 * A club proxy record whose Init converts the status string into the ClubProxyStatus enum by name.
 */
using UnityEngine;
using System;

namespace DataNet
{
    [System.Serializable]
    public class S4ClubProxyEntity
    {
        public int id;
        public int fromId;
        public int toId;
        public int gpIndex;
        public ClubProxyStatus state;
        [HideInInspector]
        public string status;
        public void Init()
        {
            // Enum.Parse is case-sensitive and throws on a null or unknown name.
            state = (ClubProxyStatus)Enum.Parse(typeof(ClubProxyStatus), status);
        }
    } 
}
