/*
 * Powers an area or single-target hit by spending the summoner's health instead of the firing
 * role's. If the summoner's rtHp is below its share of hp, the event ends after the shout and cast
 * notification, before the hit sound and any damage. Otherwise rtHp is set to the share and the
 * spent amount becomes the skill's atkP. Range, centre, cone and direction are all taken from the
 * firing role and its target.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    ///     伤害范围-陷阱使用的技能，技术发起者为buff发起者，最后的伤害是根据陷阱使用者计算削减的血量的
    /// </summary>
    public class Game_RoleSkillEvt_HitArea_LostHP_trap : Game_RoleSkillEvt
    {
        [SerializeField] private KeyRefGameObj[] _hitFx; //受击的特效

        [SerializeField] private float _HPRate = 0.2f;
        [SerializeField] private float _checkAngle;

        //比例 
        [SerializeField] private float _hitReduceRate;

        //范围中心
        [SerializeField] private eChooseTarget _posBase = eChooseTarget.pick_target;


        [Header("-audio-")] [SerializeField] private Game_RoleAudio _sndHit;
        [SerializeField] private Game_RoleAudio _sndShout;

        public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
        {
            if (role == null) return;
            

            Ex.fmod_play(_sndShout, role, Vector3.zero);
            role.notify("msg_enchant_cast", role,  target,  skill, role.rwDir);

            // The firing role must have a summoner; its data supplies both the cost and the health
            // being reduced.
            var prop = role.rwSummoner.getFData();

            // Example: summoner health 500 of 1000, rate 0.2 gives 500 − 200 = 300, which is spent
            // as the skill attack while health drops to the remaining share of 200.
            var lostHp = Ex.getProp(prop, eRolePropType.rtHp, role.rwSummoner) -
                         Ex.getProp(prop, eRolePropType.hp, role.rwSummoner) * _HPRate;

            // Unlike the caster-paid event, a summoner below the share ends the event here instead
            // of spending nothing.
            if (lostHp < 0)
            {
                return;
            }

            // Health floor of 1 keeps the summoner alive; at exactly the share nothing is spent and
            // health stays at the share.
            Ex.setProp(prop, eRolePropType.rtHp,
                (Ex.getProp(prop, eRolePropType.hp, role.rwSummoner) * _HPRate).max(1));

            // lostHp is not negative here, so max(0) leaves it unchanged.
            Ex.setProp(skill.rRunData, eRoleSkillPropType.atkP, lostHp.max(0));


            //计算范围
            var radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);

            Ex.getScaleBaseRadius(skill);

            Ex.fmod_play(_sndHit, role, Vector3.zero);


            // A radius under 0.01 means single-target mode, with reach measured from the firing
            // role, not from the summoner.
            if (radius < 0.01f)
            {
                #region 自身距离

                if (target == null)
                {
                    return;
                }

                var dis = target.rTrans.position - role.rTrans.position;
                dis.y = 0;
                var sqrMag = dis.sqrMagnitude;

                //攻击距离
                var skillAtkDis = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);

                // A skill atkDis above 0.1 overrides the firing role's atkDis; the collider sizes
                // are added and the result floored at 1.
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

                Game_RoleSkill.onHit(role, target, skill, 0, role.rwDir, hitFx);

                #endregion 
            }
            else
            {
                #region 打击范围判定
                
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

                if (posRole == null)
                {
                    return;
                }


                // Opposing roles are found relative to the firing role's layer, around posRole's
                // root position.
                var hitList = skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(role), radius,
                    posRole.rTrans.position);
                if (hitList.Length > 0)
                {
                    foreach (var hitOne in hitList)
                    {
                        if (hitOne == null || hitOne.rIsAlive == false)
                        {
                            continue;
                        }

                        if (_checkAngle > 0.1f)
                        {
                            // The cone is measured from the firing role's position and facing.
                            var dirOne = hitOne.rTrans.position - role.rTrans.position;
                            dirOne.y = 0;
                            dirOne.Normalize();
                            if (Vector3.Angle(dirOne, role.rwDir) > _checkAngle)
                            {
                                continue;
                            }
                        }


                        //方向
                        var dir = hitOne.rTrans.position - posRole.rTrans.position;
                        if (dir == Vector3.zero)
                        {
                            dir = role.rwDir;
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

                        // With a reduce rate set, roles other than the chosen target get the
                        // negated rate; the chosen target gets 0.
                        if (_hitReduceRate > 0.000001f && hitOne != target)
                        {
                            Game_RoleSkill.onHit(role, hitOne, skill, -_hitReduceRate,
                                dir, hitFx);
                        }
                        else
                        {
                            Game_RoleSkill.onHit(role, hitOne, skill, 0,
                                dir, hitFx);
                        }
                    }
                }
                #endregion
            }
        }
    }
}
