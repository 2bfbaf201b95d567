/*
 * Serializable record pairing an eOp and a Game_Role_Property with a string _spData.
 */
using System;
using CommonCode;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    [Serializable]
    public class Game_Role_PropMod
    {
        public eOp               _op;
        public string            _spData;           // static不是_p的原因 是因为也存在非召唤物修改的
        public Game_Role_Property       _prop;

    }

}
