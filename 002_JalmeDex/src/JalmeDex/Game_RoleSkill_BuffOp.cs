using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    // 战技buff组操作
    public class Game_RoleSkill_BuffOp : Game_RoleSkill
    {
        /// <summary>
        /// Buff-group skill. Only configuration is kept here, and it is always usable as a
        /// non-action skill.
        /// </summary>
        [Header("------")]
        [SerializeField] private Game_RoleSkill_BuffOpCfg[] _opCfg;
        [SerializeField] private eChooseTarget _areaPosBase;  // 搜索范围的中心点
        [SerializeField] private bool _banSelf;         // 禁止施加给自己
        [SerializeField] private bool _onlySelf;        // 仅施加给自己
        [SerializeField] private bool _casterIsSelf;    // caster是自己
        [SerializeField] private bool _affectEnemyInCludeSelf;    // 是否影响自己的敌人(范围内)

        //判断技能当前可使用
        public override bool canUse()
        {
            // No cost, cooldown or condition checks are done here.
            return true;
        }

        // 是否是持续施法技能
        public override bool isActionSkill()
        {
            return false;
        }
    }
}
