/*
 * Serializable save record for one arena map node, holding its position, node data, role info,
 * next-node strings, completion flag and buff id.
 */
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;
using System;

namespace JalmeDex
{
    [Serializable]
    public class Ui_Arena_MapNodeSave
    {
        public string _id;
        public float _posX;
        public float _posY;
        public string _nodeData;
        public ArenaRoleInfo _roleInfo;
        public string[] _nextNodeList;

        public bool _isComplete;

        //-1表示没有buff
        public int _buffId = -1;
    }
}
