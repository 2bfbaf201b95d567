/*
 * Launches chain projectiles for a skill and resolves their hits with distance-based bonus damage.
 * fire reads distance, count and the two bonus multipliers from the skill's run data. It picks a
 * cast point from the first listed bone the role has and builds one hit callback that every
 * projectile shares. With a positive _fanAngle the chains spread in a fan around the facing;
 * otherwise each is aimed at one of the closest opposing roles. Each projectile gets the chain
 * time, stop time and an optional bone to follow, and is announced through "msg_on_castObj".
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
    public class Game_RoleSkillEvt_ChainCatch : Game_RoleSkillEvt
    {
        [SerializeField]
        private RefGameObject _pfbChain;
        [SerializeField]
        private float _chainTime = 0.4f;
        [SerializeField]
        private float _stopTime;
        [SerializeField]
        private RefGameObject _hitFx;
        [SerializeField]
        private float _fanAngle;
        [SerializeField]
        private float _fanAngleInv = 10;
        [SerializeField]
        private string[] _castBone;
        [SerializeField]
        private bool _chaseBone;

        [Header("-audio-")]
        [SerializeField]
        private Game_RoleAudio _sndHit;

        private static IEnumerable _boneList = Const._boneList;

        private void Awake()
        {
            //处理图腾改变弓箭召唤物的数据
            _onKey += " totem";
        }

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            //---get skill prop---
            var lSkillDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);
            var lMul = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.mul);
            var lRangeDamageX = Ex.getProp(skill.rRunData, eRoleSkillPropType.rangeDamage_x);
            var lNearDamageX = Ex.getProp(skill.rRunData, eRoleSkillPropType.nearDamage_x);

            // Falls back to the role's transform position and an empty bone key when none of the
            // listed bones exist. The loop stops at the first match, so list order sets priority.
            var lBoneKey = "";
            var lCastPos = role.rTrans.position;
            for (int i = 0; i < _castBone.Length; i++)
            {
                if (role.hasBone(_castBone[i]))
                {
                    lBoneKey = _castBone[i];
                    lCastPos = role.getBonePos(_castBone[i]);
                    break;
                }
            }

            // Searches the opposite team. A role on any layer other than team_0 searches team_0.
            // This layer is only used by the closest-target branch.
            var lLayer = role.gameObject.layer == eLayer.team_0.toInt()
                            ? eLayer.team_1
                            : eLayer.team_0;

            // Shared by all chains launched in this call. It captures the cast point, so bonus
            // distance is measured from where the chains started, not from the role's later
            // position.
            var lOnHit = new System.Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float>
                       ((Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamage_x) => {
                           // The skill may swap the hit effect through getRepFx. A pooled instance
                           // is used when the pool returns one; otherwise a new one is
                           // instantiated. Either way it goes to the hit role's hit position, or
                           // to the raw hit point when no role was hit.
                           var lPfbFx = skill.getRepFx(_hitFx);
                           if (lPfbFx.loaded != null)
                           {
                               var fx = SingletonUnity<fx_tool_pool>.Instance
                                                                    .getFx(lPfbFx, hitOne != null
                                                                                 ? hitOne.rHitPos
                                                                                 : hitPos);
                               if (null == fx)
                               {
                                   GameObject.Instantiate(lPfbFx.loaded,
                                                          hitOne != null
                                                              ? hitOne.rHitPos
                                                              : hitPos,
                                                          Quaternion.identity)
                                             .GetComponent<Game_Fx>()
                                             .setScale(role, hitOne);
                               }
                               else
                               {
                                   fx.GetComponent<Game_Fx>()
                                     .setScale(role, hitOne);
                               }
                           }

                           _sndHit.fmod_play(role);
                           float lNewDamage = 0;
                           // Only the far multiplier passes through the prop manager for this
                           // caster and target pair. The near multiplier is used as read from run
                           // data.
                           var lTmpRangeX = SingletonUnity<Glb_SkillPropManager>.Instance.getPropChange(skill.rRole,
                                                                                                       eRoleSkillPropType
                                                                                                          .rangeDamage_x,
                                                                                                       lRangeDamageX,
                                                                                                       "msg_generic",
                                                                                                       role,
                                                                                                       hitOne);
                           // Bonus uses horizontal distance, with y zeroed. Past the far
                           // threshold, the far multiplier scales the excess. Inside the near
                           // threshold, the near multiplier scales the shortfall. Each term goes
                           // through max(0). Example with far 6 and multiplier 0.5: a hit 10 units
                           // away adds 0.5 × 4 = 2.
                           if (0.0001f < lTmpRangeX || 0.0001f < lNearDamageX)
                           {
                               var lDis = hitPos - lCastPos;
                               lDis.y = 0;
                               var lDisValue = lDis.magnitude;
                               var lRangeValue = lDisValue - Vals.Inst._exVals._rangeDisFar;
                               lNewDamage += (lTmpRangeX.max(0) * lRangeValue).max(0);
                               lRangeValue = Vals.Inst._exVals._rangeDisNear - lDisValue;
                               lNewDamage += (lNearDamageX.max(0) * lRangeValue).max(0);
                           }
                           // A hit with no role plays the effect and sound but deals no damage.
                           // Damage is the distance bonus plus the projectile's own extra value,
                           // with the chain's right vector as direction.
                           if (hitOne != null)
                           {
                               Game_RoleSkill.onHit(role, hitOne, skill, lNewDamage + exDamage_x, fly.rTrans.right, null, null);
                           }
                       });

            if (_fanAngle > 0.001f)
            {
                // Fan width grows by _fanAngleInv per extra chain but is capped at _fanAngle.
                // Example: step 10, cap 25, four chains. 10 × 3 = 30 exceeds 25, so the width is
                // 25 and the step is 25 / 3 ≈ 8.33. The first chain is turned by half the width,
                // and each later one is turned back by one step.
                var lFanAngle = _fanAngleInv * (lMul - 1) > _fanAngle
                                     ? _fanAngle
                                     : _fanAngleInv * (lMul - 1);
                var lStepAng  = lMul > 1 ? lFanAngle / (lMul - 1) : 0;
                var lBaseDir  = lMul > 1 ? role.rwDir.rotateY(lFanAngle * 0.5f) : role.rwDir;
                for (int i = 0; i < lMul; i++)
                {
                    if (i != 0)
                    {
                        lBaseDir = lBaseDir.rotateY(-lStepAng);
                    }
                    // When the chain prefab is not loaded nothing is launched, but the direction
                    // still advances on later passes.
                    if (_pfbChain.loaded)
                    {
                        var lGFly = GameObject.Instantiate(skill.getRepFx(_pfbChain).loaded, lCastPos, Quaternion.identity);
                        var lGoFly = lGFly.GetComponent<Game_CastObj>();
                        lGoFly._evtHit += lOnHit;
                        lGoFly.init(role, null, skill, lBaseDir, lSkillDis, _chainTime, _stopTime, _chaseBone ? lBoneKey : "");
                        role.notify("msg_on_castObj", role, target, skill, lGoFly);
                    }
                }
            }
            else
            {
                // The chain count is cut to the number of roles found. Three chains with one role
                // in range launch one chain, and an empty result returns before anything is
                // created.
                var lRoles = skill.getRoles_closest(lCastPos, lLayer, lSkillDis);
                lMul = Mathf.Min(lMul, lRoles.Count);
                if (lMul == 0)
                {
                    return;
                }
                for (int i = 0; i < lMul; i++)
                {
                    var lRole = lRoles[i];
                    if (_pfbChain.loaded)
                    {
                        var lGFly = GameObject.Instantiate(skill.getRepFx(_pfbChain).loaded, lCastPos, Quaternion.identity);
                        var lGoFly = lGFly.GetComponent<Game_CastObj>();
                        // Aims at the role's centre. When that centre is within 0.1 units of the
                        // cast point (squared 0.01), the role's facing is used instead, so a
                        // near-zero vector is not normalised.
                        var lDirAuto = lRole.rCenterPos - lCastPos;
                        lGoFly._evtHit += lOnHit;
                        lGoFly.init(role, lRole, skill,
                                    lDirAuto.sqrMagnitude > 0.01f ? lDirAuto.normalized : role.rwDir,
                                    lSkillDis,
                                    _chainTime,
                                    _stopTime,
                                    _chaseBone ? lBoneKey : "");
                        role.notify("msg_on_castObj", role, target, skill, lGoFly);
                    }
                }
            }
        }
    }
}
