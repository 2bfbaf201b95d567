/*
 * Scales a hit by the overlap level of a buff found on the caster or on the target. The level
 * drives both an extra damage value and a growth factor for the radius. The buff can also be made
 * mandatory, so the event does nothing without it. Under a radius of 0.01 only the target is hit,
 * with its effect either fitted to the target or taken from the pool at its hit position.
 * Otherwise an optional area effect is spawned at the centre, and each living opposing role in
 * range and in the cone is hit.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    ///     伤害范围，根据buff叠加情况自动增加
    /// </summary>
    public class Game_RoleSkillEvt_HitArea_buffOverLap : Game_RoleSkillEvt
    {
        [SerializeField] private KeyRefGameObj[] _hitFx; //受击的特效

        [SerializeField] private RefGameObject _areaFxPfb;

        //范围中心
        [SerializeField] private eChooseTarget _posBase = eChooseTarget.pick_target;

        /// <summary>
        /// Role searched for _buffPfb: pick_caster means the caster, and any other value means the
        /// target.
        /// </summary>
        [SerializeField] private eChooseTarget _buffRole;
        [SerializeField] private RefGameObject _buffPfb;

        /// <summary>
        /// Radius growth per overlap level: radius 3, level 2 and rate 0.5 give 3 × (1 + 1) = 6.
        /// </summary>
        [SerializeField] private float _radiusPerRate;
        /// <summary>
        /// Extra damage per overlap level, passed as the fourth onHit argument: level 3 at 10 gives
        /// 30, and no buff gives 0.
        /// </summary>
        [SerializeField] private float _exDamagePerRate;


        //需要存在buff才会触发
        [SerializeField] private bool _makeHitWithBuff;


        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        
        [SerializeField] private float _checkAngle;

        //比例 
        [SerializeField] private float _hitReduceRate;

        /// <summary>
        /// True spawns the effect through instFxHit on the target; false takes one from
        /// fx_tool_pool at rHitPos and turns it to the caster's facing.
        /// </summary>
        [SerializeField] private bool _fitScale;

        [SerializeField] private bool _fitOnTerrain;

        
        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null) return;

            // Holds the buff found or null; it is looked up before any sound, so a missing
            // mandatory buff ends the event with no sound or notification.
            var buffTarget = _buffRole == eChooseTarget.pick_caster ? role.hasBuff(_buffPfb.rResName) : target.hasBuff(_buffPfb.rResName);

            if (_makeHitWithBuff && buffTarget == null) return;

            Ex.fmod_play(_sndShout, role, Vector3.zero);
            role.notify("msg_enchant_cast", role,  target,  skill, role.rwDir);

            //Buff 存在与否，影响了伤害不同的方法
            var overlapLv = buffTarget != null ? buffTarget.rOverlapLv : 0;

            //计算范围
            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);

            //增加的数值伤害
            var exDamage = overlapLv * _exDamagePerRate;
            // A base radius of 0 stays 0 at every level, so such a skill always takes the
            // single-target path.
            radius = radius * (1 + overlapLv * _radiusPerRate);

            Ex.fmod_play(_sndHit, role, Vector3.zero);

            if (radius < 0.01f)
            {
                if (target == null)
                {
                    return;
                }
                var dis = target.rTrans.position - role.rTrans.position;
                dis.y = 0;
                var sqrMag = dis.sqrMagnitude;

                //攻击距离
                var skillAtkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);

                var atkDis = skillAtkDis > 0.1f ? skillAtkDis : Ex.getProp(role.getFData(), eRolePropType.atkDis, role);
                atkDis += role.rMisc._colSize + target.rMisc._colSize;
                atkDis = Mathf.Max(1, atkDis);

                if (sqrMag > atkDis * atkDis)
                {
                    return;
                }


                //击中特效
                RefGameObject hitFx = null;
                if (_hitFx.Length > 0)
                {
                    hitFx = _hitFx.randGet()._val;
                }
                else
                {
                    hitFx = skill.getRepHitFx();
                }

                // The chosen effect goes through getRepFx before spawning; onHit below gets no
                // effect argument because the effect is spawned here.
                var reppedHitFx = skill.getRepFx(hitFx);
                //受击特效位置
                var hitPos = target.rHitPos;


                if (_fitScale)
                {
                    Game_ExFunc.instFxHit(reppedHitFx, target, role);
                }
                else
                {
                    var fx = SingletonUnity<fx_tool_pool>.Instance.getFxWithDefaultGo(reppedHitFx, hitPos);
                    // The pool result and its Game_Fx component may each be missing, so both are
                    // checked before the direction is set.
                    var fxComp = fx?.GetComponent<Game_Fx>();
                    if (fxComp != null)
                    {
                        fxComp.setDir(role.rwDir);
                    }
                }

                Game_RoleSkill.onHit(role, target, skill, exDamage, role.rwDir);
            }
            else
            {
                Game_Role posRole = null;
                // When key equals _key_trap, the target becomes the centre even if pick_caster is
                // configured.
                if (_posBase == eChooseTarget.pick_caster && key != _key_trap)
                {
                    posRole = role;
                }
                else
                {
                    posRole = target;
                }

                if (posRole == null) return;

                // The area effect is sized with the grown radius, so it matches the area actually
                // checked.
                if (_areaFxPfb.loaded)
                    Game_ExFunc.instFxAOE(_areaFxPfb.loaded, radius, posRole.rTrans.position);


                var hitList = skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(role), radius, posRole.rTrans.position);
                if (hitList.Length > 0)
                {
                    foreach (var hitOne in hitList)
                    {
                        if (hitOne == null || hitOne.rIsAlive == false)
                        {
                            continue;
                        }

                        // The cone is measured from the caster, not from the area centre.
                        if (_checkAngle > 0.1f)
                        {
                            var dirOne = hitOne.rTrans.position - role.rTrans.position;
                            dirOne.y = 0;
                            dirOne.Normalize();
                            if (Vector3.Angle(dirOne, role.rwDir) > _checkAngle)
                            {
                                continue;
                            }
                        }

                        RefGameObject hitFx = null;
                        if (_hitFx.Length > 0)
                        {
                            hitFx = _hitFx.randGet()._val;
                        }
                        else
                        {
                            hitFx = skill.getRepHitFx();
                        }

                        //方向
                        var dir = hitOne.rTrans.position - posRole.rTrans.position;
                        if (dir == Vector3.zero)
                        {
                            dir = role.rwDir;
                        }

                        // With a reduce rate set, roles other than the chosen target get the
                        // negated rate instead of the buff-scaled exDamage.
                        if (_hitReduceRate > 0.000001f && hitOne != target)
                        {
                            Game_RoleSkill.onHit(role, hitOne, skill, -_hitReduceRate,
                                dir, hitFx);
                        }
                        else
                        {
                            Game_RoleSkill.onHit(role, hitOne, skill, exDamage,
                                dir, hitFx);
                        }
                    }
                }
            }
        }
    }
}
