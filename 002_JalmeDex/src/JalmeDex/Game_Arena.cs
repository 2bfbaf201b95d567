/*
 * Serializable arena map definitions. Json_Data_Arena describes one arena: node types, layers and
 * paths, spacing, total size, level limits, versus buffs and weekend data. Data_Arena_Node pairs
 * an id with a node string, and each path layer has a node count range. Json_Arena_PathLayer keeps
 * its random node list as one string, while Data_Arena_PathLayer holds it as KeyValI entries with
 * a stored total.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Spine.Unity;
using DG.Tweening;
using DataNet;
using CommonCode;
using static CommonCode.Glb;

namespace JalmeDex
{
    [Serializable]
    public class Data_Arena_Node
    {
        public string _id = "";
        public string _nodeData = "";

        /// <summary>
        /// The type is the text before the first space; data with no space is the type as a whole.
        /// </summary>
        public string getNodeType()
        {
            // For "elite 3", IndexOf returns 5 and the type is "elite"; an empty _nodeData gives
            // back an empty type.
            var index = _nodeData.IndexOf(' ');
            if (index < 0) return _nodeData;
            return _nodeData.Substring(0, index);
        }
    }
    [Serializable]
    public class Json_Arena_PathLayer
    {
        public int _index;
        public int _nodeMin;
        public int _nodeMax;
        public string _randNodeList = "";
    }
    [Serializable]
    public class Json_Data_Arena
    {
        public string _id = "";
        public int _allowLv;
        public int _weight;
        public Data_Arena_Node[] _nodesDefine;
        public Json_Arena_PathLayer[] _layers;
        public Json_Arena_PathLayer[] _paths;
        public float _layerDis;
        public float _pathDis;
        public float _randNodeOffset;
        public float _totalW;
        public float _totalH;
        public string[] _vsBuffs;
        public int _maxEqLv;
        public JsonArenaWeekEndData _weekEnd;

    }

    [Serializable]
    public class Data_Arena_PathLayer
    {
        public int _index;
        public int _nodeMin;
        public int _nodeMax;
        public KeyValI[] _randNodeList;
        public int _totalRandVal;
    }
}
