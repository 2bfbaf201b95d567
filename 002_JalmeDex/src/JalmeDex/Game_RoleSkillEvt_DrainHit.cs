/*
 * Deals hits for a drain skill and turns the number of successful hits into a buff on the skill's
 * owner. When the skill radius is below 0.01, fire hits only the given target, and only if it is
 * within attack reach. Otherwise it hits living enemies in an area centred on the caster or the
 * target, optionally limited to a cone in front of the caster. Each successful onHit raises
 * _hitCount. LateUpdate then applies _addBuff once with power raised by the capped count and
 * resets it, so several fires in one frame merge into one buff application.
 */
using CommonCode;
using DG.Tweening;
using Spine.Unity;
using System;
using UnityEngine;
using System.Linq;
using JsonFx.Json;

namespace JalmeDex
{
    /// <summary>
	/// 吸取击中回血
	/// </summary>
    public class Game_RoleSkillEvt_DrainHit : Game_RoleSkillEvt
    {
        [SerializeField]
        private eChooseTarget _posBase = eChooseTarget.pick_target;

        [SerializeField]
        private KeyRefGameObj[] _hitFx;

        [SerializeField]
        private float _checkAngle;

        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit;

        //吸取buff
        [SerializeField]
        private RefGameObject _addBuff;

        //每层为 1 个
        [SerializeField]
        private int _buffPowerMax = 3;

        private int _hitCount = 0;
        
		private Game_RoleSkill _skill;

        private void Awake()
        {
            // _skill is taken from this object in Awake, and LateUpdate reads it rather than the
            // skill passed to fire.
            this._skill = GetComponent<Game_RoleSkill>();
            this._onKey = this._onKey + " ";
        }

        public override void fire(string key, Game_Role role, Game_Role target,
            Game_RoleSkill skill, params object[] exData)
        {
            if (role == null)
            {
                return;
            }

            // msg_enchant_cast is sent before any range check, so it goes out even when the target
            // later proves to be out of reach.
            role.notify("msg_enchant_cast", role, target, skill, role.rwDir);

            float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);
            float scaleBaseRadius = Ex.getScaleBaseRadius(skill);

            Ex.fmod_play(this._sndHit, role, default(Vector3), null);

            // A near-zero radius selects single-target mode, which requires a non-null target.
            if (radius < 0.01f)
            {
                //检查目标是否正处于技能攻击范围内(技能本身有一个指定的攻击范围): 大范围攻击时会不需要
                {
                    // Reach is tested on the horizontal plane with squared lengths: a skill atkDis
                    // of 2 plus collision sizes 0.5 and 0.5 gives 3, squared 9, so a target at
                    // offset (2,0,2) with squared distance 8 is in reach.
                    Vector3 dis = target.rTrans.position - role.rTrans.position;
                    dis.y = 0;

                    float curPosSDis = dis.sqrMagnitude;
                    float setPropAtkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);

                    // The skill's atkDis is used when above 0.1; otherwise the caster's own atkDis
                    // property applies.
                    float colDis = setPropAtkDis > 0.1f ? 
                        setPropAtkDis : Ex.getProp(role.getFData(), eRolePropType.atkDis, role);

                    colDis += role.rMisc._colSize + target.rMisc._colSize;
                    // The reach is never below 1, whatever the configured distances.
                    colDis = UnityEngine.Mathf.Max(1, colDis);

                    if (curPosSDis > (colDis * colDis))
                    {
                        return;
                    }
                }


                if (this._hitFx.Length > 0)
				{
                    // A random effect from _hitFx, swapped through the skill's replacement lookup,
                    // is placed at the target and faces the caster's direction.
                    RefGameObject obj = CommonCode.Ex.randGet(this._hitFx, null)._val;
                    Game_Fx hitFx = GameObject.Instantiate(skill.getRepFx(obj).loaded, target.rHitPos
                        , Quaternion.identity).GetComponent<Game_Fx>();
                    hitFx.setDir(role.rwDir);
                }

                if (Game_RoleSkill.onHit(role, target, skill, 0, role.rwDir))
                {
                    this._hitCount++;
                }
            }
            else
            {
                Game_Role hitBase = null;

                // pick_caster centres the area on the caster, except when the key is the trap key;
                // then, and for any other setting, the target is the centre.
                if (this._posBase == eChooseTarget.pick_caster 
                    && (key != _key_trap) 
                    )
                {
                    hitBase = role;
                }
                else
                {
                    hitBase = target;
                }


                // A missing centre role ends the fire with no hits.
                if (hitBase == null)
                {
                    return;
                }

                Vector3 hitPos = hitBase.rTrans.position;
                    
                Vector3 pos = hitPos;

                eLayer layer = role.getOppositeLayerE();

                Game_Role[] roles = skill.getTargetListByArea(layer, radius, pos);

                if (roles.Length > 0)
                {
                    // Overlap damage is computed once from the count of roles found, which
                    // includes dead roles and roles later rejected by the angle check.
                    float damage_m = skill.getOverlapDamage(roles.Length);


                    foreach (Game_Role hitOne in roles)
                    {
                        if (hitOne == null || hitOne.rIsAlive == false)
                        {
                            continue;
                        }
                        //角度判断
                        if (this._checkAngle > 0.1f)
                        {
                            Vector3 dir = hitOne.rTrans.position - role.rTrans.position;
                            dir.y = 0;
                            dir.Normalize();

                            float angle = Vector3.Angle(dir, role.rwDir);
                            if (angle > this._checkAngle)
                            {
                                continue;
                            }
                        }

                        RefGameObject hitFxObj = null;
                        if (this._hitFx.Length > 0)
                        {
                            hitFxObj = CommonCode.Ex.randGet(this._hitFx, null)._val;
                        }
                        else
                        {
                            hitFxObj = skill.getRepHitFx();
                        }

                        // The hit direction points from the area centre to the victim; for the
                        // centre role itself it is zero, so the caster's facing is used instead.
                        Vector3 hitDir = hitOne.rTrans.position - hitPos;

                        if (hitDir == Vector3.zero)
                        {
                            hitDir = role.rwDir;
                        }

                        if (Game_RoleSkill.onHit(role, hitOne, skill, damage_m, hitDir, hitFxObj))
                        {
                            this._hitCount++;
                        }
                    }
                }
            }
        }

        private void LateUpdate()
        {
            // Example: five hits in a frame with _buffPowerMax 3 and skill power 2 give one buff
            // of power 5, and the count returns to zero.
            if (this._hitCount > 0)
            {
                this._hitCount = UnityEngine.Mathf.Min(this._hitCount, this._buffPowerMax);
                int power = Ex.getPropInt(this._skill.rRunData, eRoleSkillPropType.power);
                float buffTime = Ex.getProp(this._skill.rRunData, eRoleSkillPropType.buff_time);
                this._skill.rRole.addBuff(this._addBuff.loaded, this._skill.rRole, this._skill, power + this._hitCount, buffTime);
                this._hitCount = 0;
            }
        }
    }
}
