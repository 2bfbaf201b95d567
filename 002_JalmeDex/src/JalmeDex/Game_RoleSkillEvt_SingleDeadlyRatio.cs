using CommonCode;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// rateVal is hidden from the inspector and meant to be set at runtime, not configured.
    /// </summary>
    [Serializable]
    public class Data_SingleDeadlyRatio
    {
        public int damageMul;
        public int weight;
        public int ascendPerAddWeight;

        [HideInInspector]
        public int rateVal = 0;
    }

    // 猎杀-心眼外环
    public class Game_RoleSkillEvt_SingleDeadlyRatio : Game_RoleSkillEvt
    {
        [SerializeField]
        Data_SingleDeadlyRatio[] _ratioCfg;

        Game_RoleSkill _skill;

        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            
        }

    }
}
