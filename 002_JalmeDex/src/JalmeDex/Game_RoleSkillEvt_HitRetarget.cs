/*
 * Hits the given target, or the AI's new pick if that target is missing or dead. A target that is
 * null, stealthed or beyond attack reach ends the call. Otherwise it spawns a hit effect, plays
 * the hit sound and calls onHit.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 伤害目标死亡或失效后，重新选择目标
    /// patch_eff-230, atk_3S-10
    /// </summary>
    public class Game_RoleSkillEvt_HitRetarget : Game_RoleSkillEvt
    {
        [SerializeField] private RefGameObject[] _hitFx;
        [SerializeField] private bool _fitScale;
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (role == null)
                return;
            Ex.fmod_play(_sndShout, role);

            // Without an AI, a missing or dead target ends the call. With one, whatever rwTarget
            // holds after reTarget is used, and only null or stealth is rejected below.
            if (target == null || !target.rIsAlive)
            {
                if (role.rAi != null)
                {
                    role.rAi.reTarget();
                    target = role.rAi.rwTarget;
                }
                else
                    return;
            }

            //判断施放者和目标是否在范围内
            if (target == null || target.rwStealth)
                return;

            var disVect = target.rTrans.position - role.rTrans.position;
            disVect.y = 0;

            var dis = disVect.sqrMagnitude;
            var atkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true);
            var defDis = atkDis > 0.1f ? atkDis : Ex.getProp(role.getFData(false), eRolePropType.atkDis, role);
            // Reach is the skill's atkDis above 0.1, otherwise the caster's own, plus both
            // collision sizes and clamped to at least 1. Example: 0.05 from the skill falls back
            // to a caster atkDis of 2, which becomes 2.8 with sizes 0.4 and 0.4.
            defDis = defDis + role.rMisc._colSize + target.rMisc._colSize;
            defDis = Mathf.Max(1f, defDis);
            if (dis > defDis * defDis)
                return;

            //特效
            RefGameObject fxRef = null;
            if (_hitFx.Length != 0)
            {
                fxRef = CommonCode.Ex.randGet(_hitFx, null);
            }
            else
            {
                fxRef = skill.getRepHitFx();
            }
            var fx = skill.getRepFx(fxRef);

            // With _fitScale, instFxHit sizes the effect from the target and the caster. Otherwise
            // a pooled effect spawns at the hit position, aimed only if it has a Game_Fx.
            if (_fitScale)
            {
                Game_ExFunc.instFxHit(fx, target, role, null);
            }
            else
            {
                var go = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(fx, target.rHitPos);
                var fx_obj = go?.GetComponent<Game_Fx>();
                if (fx_obj != null)
                    fx_obj.setDir(role.rwDir);            
            }

            Ex.fmod_play(_sndHit, role);
            Game_RoleSkill.onHit(role, target, skill, default, role.rwDir, null);
        }
    }
}
