/*
 * A short gang member record: two ids, a game user name and a ban flag.
 */
using UnityEngine;
using JsonFx.Json;
using System;
namespace DataNet
{
    [System.Serializable]
    public class GangSimpleMemberDomain
    {
        public int bdId;
        public int memberId;
        public string gameUserName;
        public bool isBan;

    }
}
