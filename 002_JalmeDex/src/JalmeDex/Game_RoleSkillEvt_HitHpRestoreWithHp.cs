/*
 * Ties the skill's hit-HP-restore to how healthy the caster is, then deals the hit. fire reads the
 * radius first, resets the skill's run data, and writes the curve value as hitHpRestore so that
 * the following hits and restore popups use it. A radius below 0.01 takes the single-target path,
 * which checks reach. Any larger radius hits every enemy around the chosen centre, optionally only
 * those inside a cone in front of the caster.
 */
using System;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// mk_5星-10  
    /// 根据自身HP比例变更伤害回复比例
    /// 对一定范围内敌方造成伤害
    /// </summary>
    public class Game_RoleSkillEvt_HitHpRestoreWithHp : Game_RoleSkillEvt
    {
        /// <summary>
        /// Evaluated at current HP divided by max HP, so its input normally runs from 0 (empty) to
        /// 1 (full).
        /// </summary>
        [SerializeField] private AnimationCurve _conversionRateCurve;
        [SerializeField] private KeyRefGameObj[] _hitFx;

        [SerializeField] private eChooseTarget _posBase = eChooseTarget.pick_target;
        /// <summary>
        /// Half-angle in degrees. 45 keeps targets within a 90-degree wedge, and 0.1 or less turns
        /// the cone check off.
        /// </summary>
        [SerializeField] private float _checkAngle = 0f;//施放技能者前方的检测夹角

        [SerializeField] private RefGameObject _restoreFxPfb;

        [Header("-audio-")]
        [SerializeField] private Game_RoleAudio _sndHit;

        private Game_RoleSkill _skill;

        private void Awake()
        {
            _skill = GetComponent<Game_RoleSkill>();
            _onKey += " ";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill,
            params object[] exData)
        {
            if (role == null)
                return;

            role.notify("msg_enchant_cast", role, target, skill, role.rwDir);

            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
            var disCheck = Ex.getScaleBaseRadius(skill);

            Ex.fmod_play(_sndHit, role);

            var fData = role.getFData(false);
            // Example: a caster with 300 of 1000 HP gives hpPer 0.3, and the curve is sampled at
            // 0.3.
            var hpPer = Ex.getProp(fData, eRolePropType.rtHp, role) / Ex.getProp(fData, eRolePropType.hp, role);

            // The reset comes before the write, so the new rate replaces any earlier value rather
            // than stacking on it. The radius was read above, before the reset.
            skill.resetRunData();
            Ex.setProp(skill.rRunData, eRoleSkillPropType.hitHpRestore, _conversionRateCurve.Evaluate(hpPer), false);

            if (radius < 0.01f)
            {
                if (target == null)
                    return;

                var disVect = target.rTrans.position - role.rTrans.position;
                // Height is dropped so that only ground distance counts.
                disVect.y = 0;

                //判断施放者和目标是否在范围内
                var dis = disVect.sqrMagnitude;
                // Reach is the skill's atkDis if that is above 0.1, otherwise the caster's own
                // atkDis. Both collision sizes are added and the result is at least 1. Squared
                // values are compared to avoid a square root. Example: atkDis 2 with sizes 0.5 and
                // 0.5 gives a reach of 3, so a target 2.5 away passes (6.25 ≤ 9).
                var atkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true);
                var defDis = atkDis > 0.1f ? atkDis : Ex.getProp(role.getFData(false), eRolePropType.atkDis, role);
                defDis = defDis + role.rMisc._colSize + target.rMisc._colSize;
                defDis = Mathf.Max(1f, defDis);
                if (dis > defDis * defDis)
                    return;

                //设置特效
                if (_hitFx.Length != 0)
                {
                    var item = CommonCode.Ex.randGet(_hitFx, null);
                    var fxRef = skill.getRepFx(item._val);
                    var pos = target.rHitPos;
                    var gameObject = GameObject.Instantiate(fxRef.loaded, pos, Quaternion.identity);
                    gameObject.GetComponent<Game_Fx>().setDir(role.rwDir);
                }
                Game_RoleSkill.onHit(role, target, skill, 0f, role.rwDir, null);
                return;
            }

            Game_Role center = null;

            // The caster is the centre only for pick_caster when the key is not the trap key.
            // Every other case centres on the target.
            if (_posBase == eChooseTarget.pick_caster && key != _key_trap)
                center = role;
            else
                center = target;

            if (center == null)
                return;

            var hitpos = center.rTrans.position;
            var checkPos = hitpos;
            var enemyCamp = Game_ExFunc.getOppositeLayerE(role);
            var targets = skill.getTargetListByArea(enemyCamp, radius, checkPos);

            if (targets.Length != 0)
            {
                // Overlap damage is computed once from the full count found. That count includes
                // entries that are later skipped as dead or outside the cone.
                float overlap = skill.getOverlapDamage(targets.Length);
                foreach (var item in targets)
                {
                    if (item == null || !item.rIsAlive)
                        continue;

                    if (_checkAngle > 0.1f)
                    {
                        var delVect = item.rTrans.position - role.rTrans.position;
                        delVect.y = 0f;
                        delVect.Normalize();
                        var angle = Vector3.Angle(delVect, role.rwDir);

                        if (angle > _checkAngle)
                            continue;
                    }

                    // A fresh random effect is drawn for each target hit.
                    var fx = _hitFx.Length != 0 ? CommonCode.Ex.randGet(_hitFx, null)._val : skill.getRepHitFx();
                    var dir = item.rTrans.position - hitpos;
                    if (dir == Vector3.zero)
                        dir = role.rwDir;

                    Game_RoleSkill.onHit(role, item, skill, overlap, dir, fx);

                    // The displayed number is max HP times the sum of the role's and the skill's
                    // hitHpRestore. For example, 1000 HP with rates 0.02 + 0.03 shows "+50". The
                    // format rounds to a whole number with an explicit sign.
                    var restoreRate = Ex.getProp(fData, eRolePropType.hitHpRestore, role) +
                                      Ex.getProp(skill.rRunData, eRoleSkillPropType.hitHpRestore, true);
                    var restoreNum = Ex.getProp(fData, eRolePropType.hp, role) * restoreRate;
                    var msg = restoreNum.ToString("+#0;-#0");
                    Game_ExFunc.popRiseMsg(msg, role.rCenterPos, Vals.Inst._colorAddHp, default, role);
                }

                if (_restoreFxPfb.loaded)
                {
                    // Passes the skill's restore rate plus one, so a rate of 0.3 gives 1.3. This
                    // runs only when the area search found targets.
                    var hit = Ex.getProp(skill.rRunData, eRoleSkillPropType.hitHpRestore, true) + 1f;
                    Game_ExFunc.instFx(_restoreFxPfb.loaded, role.rTrans.position, hit);
                }
            }
        }
    }
}
