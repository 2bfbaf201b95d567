/*
 * Drains health from the living roles found inside the skill's radius around the caster, and
 * returns the total to the caster after a short delay. fire builds a layer mask from _choseType,
 * collects and filters the roles in range, and calls drain and fxShow once per target. drain cuts
 * each target's current hp and reports the amount taken. fxShow flies a projectile from the target
 * back to the caster. A delayCall timed to the flight adds the summed heal to the caster, shows a
 * popup and plays the restore and hit effects.
 */
using CommonCode;
using DG.Tweening;
using JsonFx.Json;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
	/// 吸取生命值
	/// </summary>
    public class Game_RoleSkillEvt_Drain : Game_RoleSkillEvt
    {
        [SerializeField]
        private eChoseType _choseType = eChoseType.enemy;

        [SerializeField]
        private float _rate;

        [SerializeField]
        private RefGameObject _fxPfb;

        [SerializeField]
        private RefGameObject _hitfxPfb;

        [SerializeField]
        private AnimationCurve _flySpeedCurve;

        [SerializeField]
        private float _flyHeight;

        [SerializeField]
        private AnimationCurve _flyHeightCurve;

        [SerializeField]
        private float _flyTime;

        [SerializeField]
        private bool _allRole;

        [SerializeField]
        private bool _allAlly;

        [SerializeField]
        private bool _skipSelf = false;

        [SerializeField]
        private bool _skipSameType = false;

        [SerializeField]
        private float _restoreRate = 0.0f;

        [SerializeField]
        private RefGameObject _restoreFxPfb;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            // matcher falls back to the skill's owner when role is null, and it is used for the
            // layer choice, the search centre and the role-type comparison; the self-skip and the
            // heal still use role itself.
            Game_Role matcher = role ?? skill.rRole;
            float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);
            float buffTime = Ex.getProp(skill.rRunData, eRoleSkillPropType.buff_time);
            int power = Ex.getPropInt(skill.rRunData, eRoleSkillPropType.power);

            var targets = new List<Game_Role>(32);

            // The mask starts at scene: ally and enemy replace it with a single layer, both ORs
            // the self and opposite layers onto scene, and any other choice leaves it at scene.
            eLayer layerE = eLayer.scene;

            switch (_choseType)
            {
                case eChoseType.ally:
                    layerE = matcher.getSelfLayerE();
                    break;
                case eChoseType.enemy:
                    layerE = matcher.getOppositeLayerE();
                    break;
                case eChoseType.both:
                    layerE |= matcher.getSelfLayerE();
                    layerE |= matcher.getOppositeLayerE();
                    break;
            }


            // The area search is centred on matcher's position, using the radius read from the
            // skill's run data.
            Game_Role[] roles = skill.getTargetListByArea(layerE, radius, matcher.rTrans.position);


            if (roles.Length > 0)
            {
                foreach (Game_Role hitOne in roles)
                {
                    // _skipSelf compares against role, not matcher, so when role is null no
                    // candidate is skipped here.
                    if (this._skipSelf == true && hitOne == role)
                    {
                        continue;
                    }

                    if (this._skipSameType == true && hitOne.rMisc._roleType == matcher.rMisc._roleType)
                    {
                        continue;
                    }

                    // Only non-null living roles reach the target list, so an empty or all-dead
                    // area skips the heal block entirely.
                    if (hitOne != null && hitOne.rIsAlive == true)
                    {
                        targets.Add(hitOne);
                    }
                }
            }

            if (targets.Count > 0)
            {
                float totalHeal = 0;

                // Each target adds its drained amount plus the caster's hp times _restoreRate, so
                // the restore bonus scales with the target count: with hp 1000, _restoreRate 0.1
                // and three targets, the bonus is 300 on top of the drained total.
                targets.ForEach((Game_Role one) =>
                {
                    totalHeal += drain(role, skill, one);
                    totalHeal += Ex.getProp(role.getFData(), eRolePropType.hp, role) * this._restoreRate;
                    fxShow(role, skill, one);
                });

                // The heal is scheduled 0.1 seconds before _flyTime so it lands just as the drain
                // projectiles from fxShow reach the caster.
                this.delayCall(this._flyTime - 0.1f, () =>
                {
                    if (role != null && role.rIsAlive == true)
                    {
                        // addRtHP runs for any total, but the popup and restore effect appear only
                        // when the total is positive.
                        role.addRtHP(totalHeal);
                        if (totalHeal > 0)
                        {
                            // The "+#0;-#0" format rounds to a whole number with an explicit sign,
                            // so 152.6 shows as "+153".
                            string msg = totalHeal.ToString("+#0;-#0");
                            Vector3 pos = role.rCenterPos;
                            Color color = Vals.Inst._colorAddHp;
                            Game_ExFunc.popRiseMsgHitHpRestore(msg, pos, color, default(Vector3), role);

                            if (this._restoreFxPfb.loaded)
                            {
                                Game_ExFunc.instFx(this._restoreFxPfb.loaded, role.rCenterPos);
                            }
                        }
                    }

                    // The hit effect is spawned on the caster and a dummy 0.3-second tween keeps
                    // moving it to the caster's centre each step, then ends it on completion.
                    if (this._hitfxPfb.loaded != null)
                    {
                        RefGameObject obj = skill.getRepFx(this._hitfxPfb);
                        Game_Fx fx = GameObject.Instantiate(obj.loaded, role.rCenterPos, Quaternion.identity).GetComponent<Game_Fx>();
                        DOTween.To(() => 0, (val) =>
                        {
                            fx.transform.position = role.rCenterPos;
                        }, 1f, 0.3f).OnComplete(() =>
                        {
                            fx.end();
                        });
                    }
                });
            }
        }

        /// <summary>
        /// Both roles receive msg_on_atk before the alive check, so attack listeners run even for a
        /// target that is already dead, which then yields 0.
        /// </summary>
        private float drain(Game_Role role, Game_RoleSkill skill, Game_Role hitOne)
        {
            Vector3 dirNormal;
            Vector3 dir = hitOne.rHitPos - role.rTrans.position;
            dirNormal = dir.normalized;
            
            role.notify("msg_on_atk", role, hitOne, this, dirNormal);
            hitOne.notify("msg_on_atk", role, hitOne, this, dirNormal);

            if (hitOne == null || hitOne.rIsAlive == false)
            {
                return 0;
            }

            // The amount is the target's hp property times _rate, never below zero: hp 800 with
            // _rate 0.05 drains 40.
            float damage_m = CommonCode.Ex.max(Ex.getProp(hitOne.getFData(), eRolePropType.hp, hitOne) * this._rate, 0);


            {
                float preRtHp = Ex.getProp(hitOne.getFData(), eRolePropType.rtHp, hitOne);
                // Current hp is written directly, so it can drop below zero; the rIsAlive check
                // afterwards decides between the hit reaction and death handling.
                Ex.setProp(hitOne.getFData(), eRolePropType.rtHp, preRtHp - damage_m);
            }

            //飘字
            {
                if (damage_m > 0)
                {
                    // The popup floors the amount, so 40.7 shows as "-40".
                    string msg = string.Format("-{0}", CommonCode.Ex.floor(damage_m));

                    Vector3 pos = hitOne.rHitPos;
                    Color color = default(Color);
                    Vector3 rot = default(Vector3);
                    Game_Role rRole = hitOne;

                    Game_ExFunc.popHitMsg(msg, pos, color, rot, rRole);
                }
            }

            if (hitOne.rIsAlive)
            {
                //受击
                role.notify("msg_on_hit", role, hitOne, this, dirNormal);
                hitOne.notify("msg_on_hit", role, hitOne, this, dirNormal);

                // Only living targets with an AI get msg_on_hit and the AI notify; a target that
                // died instead goes through processDead with the skill as the cause.
                if (hitOne.rAi != null)
                {
                    hitOne.rAi.onNotify(role, role);
                }
            }
            else
            {
                Game_Event.processDead(role, hitOne, skill);
            }

            // The full computed amount is returned even when it exceeds the hp the target had
            // left, so the caster's heal is not limited by the remaining hp.
            return damage_m;
        }


        private void fxShow(Game_Role role, Game_RoleSkill skill, Game_Role target)
        {
            // The projectile is created at the target before the zero-time check, so with a
            // _flyTime of 0 it stays at the target and is not destroyed by this method.
            Vector3 startPos = target.rHitPos;
            RefGameObject obj = skill.getRepFx(this._fxPfb);
            Game_Fx hitFx = GameObject.Instantiate(obj.loaded, startPos, Quaternion.identity).GetComponent<Game_Fx>();
            Vector3 backPos = role.rCenterPos;

            if (this._flyTime == 0)
            {
                return;
            }

            DOTween.To(() => 0, (val) =>
            {
                if (role != null)
                {
                    // The return point is refreshed each tween step, so the projectile follows a
                    // moving caster.
                    backPos = role.rCenterPos;
                }


                // The speed curve positions all three axes, and then y is overwritten from the
                // height curve: from (0,0,0) to (10,2,0) with a speed value of 0.5 the point is
                // (5,1,0) before y is replaced by 2 times the height curve value.
                Vector3 pos = startPos + (backPos - startPos) * this._flySpeedCurve.Evaluate(val);

                pos.y = startPos.y + (backPos.y - startPos.y) * this._flyHeightCurve.Evaluate(val);

                hitFx.transform.position = pos;
            },
            1f, this._flyTime).SetEase(Ease.Linear).OnComplete(() =>
            {
                if (hitFx != null)
                {
                    GameObject.Destroy(hitFx.gameObject);
                }
            });
        }
    }
}
