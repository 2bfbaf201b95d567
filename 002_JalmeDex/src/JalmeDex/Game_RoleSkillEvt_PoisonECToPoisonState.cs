/*
 * Consumes the role's runtime poison charges to give the role itself a buff whose duration grows
 * with the charges spent.
 */
using CommonCode;
using FMODUnity;
using Sirenix.OdinInspector;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 消耗毒能充能给自身上Buff，充能越高，持续时间越长
    /// </summary>
    public class Game_RoleSkillEvt_PoisonECToPoisonState : Game_RoleSkillEvt
    {
        [SerializeField] RefGameObject _buffPfb;   //buff基础时间
        [SerializeField] float _exTimePerCharges = 0.1f;  //每层毒能充能对buff时间 的提升

        Game_Role _role;      //源
        Game_RoleSkill _skill;    //源技能
        void Start()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _role = _skill.rRole;
        }
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (!key.Equals(_onKey))
                return;

            // Zero charges means nothing was spent, so no buff is added.
            int chargeLv = role.rRoleElemChargesMgr.useRtElemCharges(eElemType.poison);

            if (chargeLv == 0)
                return;
            
            // Duration is base buff time * _exTimePerCharges * charges: a base of 10 at 0.1 per
            // charge with 5 charges gives 5.
            float timeBase =
                (_buffPfb.loaded.GetComponent<Game_RoleBuff>().rTime * _exTimePerCharges * chargeLv);
            role.addBuff(_buffPfb.loaded, role, skill, 0, timeBase);
        }
    }
}
