/*
 * A saved archive: the save time string and the serialized data.
 */
using UnityEngine;

namespace DataNet
{
    [System.Serializable]
    public class UserArchiveEntity
    {
        public string saveTime;
        public string data;
    }
}
