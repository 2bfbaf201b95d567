/*
 * Serializable JSON shape for a tower: a name plus one entry per level.
 */
using System;
using CommonCode;
using UnityEngine;

namespace Season6
{
    [System.Serializable]
    public class S6JsonTower
    {
        public string name;
        public S6JsonTowerLvData[] lvs;

        public void Parse(S6Tower tower)
        {
        }
    }
}
