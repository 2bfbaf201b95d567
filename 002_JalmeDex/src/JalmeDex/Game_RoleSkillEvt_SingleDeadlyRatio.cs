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

        /// <summary>
        /// Draws one entry by weight, each weight raised by ascendPerAddWeight for every point of
        /// the skill's ascend; the drawn damageMul becomes the skill's damage factor until the
        /// next draw (a factor of 1 adds nothing).
        /// </summary>
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            var useSkill = _skill != null ? _skill : skill;
            if (useSkill == null || _ratioCfg == null || _ratioCfg.Length == 0)
            {
                return;
            }
            float ascend = useSkill.rRunData.getProp(eRoleSkillPropType.ascend);
            int total = 0;
            foreach (var cfg in _ratioCfg)
            {
                cfg.rateVal = Mathf.Max(0, cfg.weight + (int)(cfg.ascendPerAddWeight * ascend));
                total += cfg.rateVal;
            }
            if (total <= 0)
            {
                return;
            }
            int roll = UnityEngine.Random.Range(0, total);
            foreach (var cfg in _ratioCfg)
            {
                if (roll < cfg.rateVal)
                {
                    useSkill.addDynamicVal(eRoleSkillPropType.damage_x, cfg.damageMul - 1);
                    return;
                }
                roll -= cfg.rateVal;
            }
        }

    }
}
