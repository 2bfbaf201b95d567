/*
 * Kills the target outright if it stands within attack reach. After the shout, it checks flat
 * distance against reach, picks a hit effect and reports the attack to the target's event manager.
 * Only then does it check the immune buffs: an immune target stops there, and any other target
 * gets the effect spawned and is passed to processDead. An immune target therefore still receives
 * the attack report but is not killed.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 忍者atk_10，主动技能击杀目标
    /// </summary>
    public class Game_RoleSkillEvt_HitNamelyDead : Game_RoleSkillEvt
    {
        [SerializeField] private RefGameObject[] _hitFx;
        [SerializeField] private bool _fitScale;
        [SerializeField] private RefGameObject[] _immuneBuffs;
        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (role == null)
                return;
            Ex.fmod_play(_sndShout, role);
            if (target == null)
                return;

            var disVect = target.rTrans.position - role.rTrans.position;
            disVect.y = 0;

            //判断施放者和目标是否在范围内
            var dis = disVect.sqrMagnitude;
            var atkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true);
            // Reach is the skill's atkDis above 0.1, else the caster's atkDis, plus both collision
            // sizes, with a minimum of 1. Example: 1.5 + 0.3 + 0.4 gives 2.2, so targets up to 2.2
            // ground units away pass.
            var defDis = atkDis > 0.1f ? atkDis : Ex.getProp(role.getFData(false), eRolePropType.atkDis, role);
            defDis = defDis + role.rMisc._colSize + target.rMisc._colSize;
            defDis = Mathf.Max(1f, defDis);
            if (dis > defDis * defDis)
                return;

            //特效
            RefGameObject fxRef = null;
            // The effect comes at random from _hitFx, or from the skill's default hit effect when
            // the list is empty. Either way it goes through the skill's replacement lookup.
            if (_hitFx.Length != 0)
            {
                fxRef = CommonCode.Ex.randGet(_hitFx, null);
            }
            else
            {
                fxRef = skill.getRepHitFx();
            }
            var fx = skill.getRepFx(fxRef);

            Ex.fmod_play(_sndHit, role);

            //击杀
            target.rEvtManager.byAtk(role, skill);

            // The attack report above has already been sent, so finding an immune buff here skips
            // only the effect and the kill.
            if (_immuneBuffs != null && _immuneBuffs.Length > 0)
            {
                //有免疫效果
                foreach (var buffRef in _immuneBuffs)
                {
                    if (target.hasBuff(buffRef.rResName))
                        return;
                }
            }

            // With _fitScale, instFxHit places the effect using both the target and the caster.
            // Otherwise a pooled effect spawns at the hit position and is aimed only if it has a
            // Game_Fx.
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

            Game_Event.processDead(role, target, skill, eDamageType.anyType);
        }
    }
}
