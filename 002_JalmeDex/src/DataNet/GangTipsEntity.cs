/*
 * A gang tip record that holds a numeric type and a global id.
 */
using UnityEngine;
using JsonFx.Json;
using System;

namespace DataNet
{
    [System.Serializable]
    public class GangTipsEntity
    {
        public int type;                            
        public string globlId;
    }
}
