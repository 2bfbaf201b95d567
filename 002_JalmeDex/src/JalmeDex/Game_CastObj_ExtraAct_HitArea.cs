/*
 * Extra action that deals the skill's overlap-attenuated damage to every living opposing role
 * within the skill radius around this object, except the role passed in as the direct target.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 范围伤害
    /// </summary>
    public class Game_CastObj_ExtraAct_HitArea : MonoBehaviour, ICastObjExtraAction
    {
        [SerializeField] private eCastObjExtraAction _type;
        
        public eCastObjExtraAction IType()
        {
            return _type;
        }

        public void IExtraAction(Game_CastObj castObj, Game_Role target)
        {
            Game_Role caster = castObj.rCaster;
            Game_RoleSkill skill = castObj.rSkill;
            if(caster == null || skill == null) return;

            float range = skill.rRunData.getProp(eRoleSkillPropType.radius);
            // Without a radius, a direct hit needs no area damage. With no target, the area query
            // still runs.
            if(range < 0.01f && target != null) return; //圆形AOE才需要，单体伤害时只需要添加io即可
            
            Game_Role[] _list = skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(caster), range, transform.position);
            if(_list.Length < 0) return;
                
            foreach (Game_Role role in _list)
            {
                // Attenuation counts every role returned, including the excluded target and dead
                // roles.
                float dmg = skill.getOverlapDamage(_list.Length);   // 计算AOE的伤害衰减影响
                if(role == null || !role.rIsAlive) continue;
                if(role == target) continue;    //排除掉原本的目标命中点
                Game_RoleSkill.onHit(caster, role, skill, dmg);
            }
        }
    }
}
