/*
 * Resolves a single-target hit. It plays the shout sound, then drops the hit if the target is
 * missing, stealthed or out of range. Otherwise it shows a hit effect and applies damage through
 * Game_RoleSkill.onHit; on success, it stacks a prefab on the target and notifies both roles.
 */
using UnityEngine;
using System.Collections.Generic;
namespace JalmeDex
{
    public class Game_RoleSkillEvt_Hit : Game_RoleSkillEvt
    {
        [SerializeField] CommonCode.RefGameObject[] _hitFx;
        [SerializeField] bool _fitScale;
        /// <summary>
        /// 弹道命中发出的堆栈tips
        /// 如游戏中的箭头
        /// </summary>
        [SerializeField] CommonCode.RefGameObject stackPfb;
        [SerializeField] bool _useExSkill;
        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndHit;
        [SerializeField] Game_RoleAudio _sndShout;
        


        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null)
            {
                return;
            }
            Ex.fmod_play(_sndShout, role);
            if (target == null || target.rwStealth)
            {
                return;
            }
            var dirVec = target.rTrans.position - role.rTrans.position;
            dirVec.y = 0;
            float dis = dirVec.sqrMagnitude;
            if (_useExSkill)
            {
                // When _useExSkill is set, the skill is taken from the last exData entry, with the
                // passed skill as the default argument.
                skill = Ex.getVal(exData, exData.Length - 1, skill);
            }
            float atkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true);
            // Range is measured on the flat plane. It is the skill's atkDis, or the role's own if
            // the skill's is 0.1 or less, plus both collision sizes, with a minimum of 1. For
            // example, 2 + 0.5 + 0.5 = 3, so squared distances above 9 miss.
            float useDis = atkDis > 0.1f ? atkDis : Ex.getProp(role.getFData(false), eRolePropType.atkDis, role);
            useDis += role.rMisc._colSize + target.rMisc._colSize;
            useDis = Mathf.Max(1, useDis);
            if (dis > useDis * useDis)
            {
                return;
            }
            CommonCode.RefGameObject fxHit = null;
            // The effect is a random pick from _hitFx, or else the skill's replacement hit effect.
            // _fitScale spawns it through instFxHit; otherwise a pooled effect appears at the
            // target's hit position, facing the attacker's direction.
            if (_hitFx.Length != 0)
            {
                fxHit = Ex.randGet(_hitFx);
            }
            else
            {
                fxHit = skill.getRepHitFx();
            }
            var fx = skill.getRepFx(fxHit);
            var hadPos = target.rHitPos;
            if (_fitScale)
            {
                Game_ExFunc.instFxHit(fx, target, role);
            }
            else
            {
                var temGo = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(fx, hadPos)?.GetComponent<Game_Fx>();
                if (temGo != null)
                {
                    temGo.setDir(role.rwDir);
                }
            }
            //播放命中受击音效
            Ex.fmod_play(_sndHit, role, default, null);

            bool suc = Game_RoleSkill.onHit(role, target, skill, 0, role.rwDir, null);

            if (suc)
            {
                if (stackPfb != null && stackPfb.loaded != null)
                {
                    List<GameObject> retList = target.addArrowToStack(stackPfb.loaded, role.rwDir, skill);
                    role.notify("msg_on_addArrowStack", role, target, skill, retList);
                    target.notify("msg_on_addArrowStack", role, target, skill, retList);
                }
            }
        }
    }
}
