/*
 * Strikes a circular area after a warning delay. Fire picks the ground point and spawns the hint
 * and area effects sized to _radius. After _hintTime it ends the hint and spawns the blast effect,
 * plays the hit sound and damages every role the skill's area check finds. The area effect is
 * hidden and ended a further 0.05 s later. These steps run in delayed callbacks that capture the
 * point and arguments from the moment of firing.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
    /// <summary>
    /// 延迟区域点出技能
    /// </summary>
    public class Game_RoleSkillEvt_DelayHitArea : Game_RoleSkillEvt
    {
        [SerializeField] float _hintTime = 1f;
        [SerializeField] float _radius = 8f;
        [SerializeField] CommonCode.RefGameObject _hintPfb;
        [SerializeField] CommonCode.RefGameObject _fxPfb;
        [SerializeField] CommonCode.RefGameObject _bombPfb;
        [SerializeField] CommonCode.RefGameObject _hitPfb;
        [SerializeField] Game_RoleAudio _sndHit;
        [SerializeField] bool _useExDataPos;

        public override void fire(string key, Game_Role role, Game_Role target,
            Game_RoleSkill skill, params object[] exData)
        {
            // The point defaults to the target's position, or to the caster's when there is no
            // target.
            Vector3 hitGoundPos = target != null ? target.rTrans.position : role.rTrans.position;
            if (_useExDataPos)
            {
                // With _useExDataPos, exData[0] overrides the point, and the default is kept if
                // that entry is missing.
                hitGoundPos = exData.getVal(0, hitGoundPos);
            }
            Game_Fx fxHint = null;
            if (_hintPfb.loaded != null)
            {
                fxHint = Game_ExFunc.instFxAOE(_hintPfb.loaded, _radius, hitGoundPos);
            }
            Game_Fx fx = null;
            if (_fxPfb.loaded != null)
            {
                fx = Game_ExFunc.instFxAOE(_fxPfb.loaded, _radius, hitGoundPos);
            }
            CommonCode.Ex.delayCallLite(_hintTime, () =>
            {
                if (fxHint != null)
                {
                    fxHint.selfEnd();
                }
                if (fx != null)
                {
                    CommonCode.Ex.delayCallLite(0.05f, () =>
                    {
                        if(fx != null)
                        {
                            fx.gameObject.SetActive(false);
                            fx.selfEnd();
                        }
                    });
                }
                if (_bombPfb.loaded != null)
                {
                    Game_ExFunc.instFxAOE(_bombPfb.loaded, _radius, hitGoundPos);
                }
                Ex.fmod_play(_sndHit, role);
                bool hasHit = false;
                skill.checkArea(role, _radius, hitGoundPos, null,(hitOne, hitList) =>
                {
                    // Damage per role depends on how many roles were caught, through
                    // getOverlapDamage on the hit count.
                    float subDamage = skill.getOverlapDamage(hitList.Length);
                    // The hit direction runs outward from the blast point to each role.
                    Vector3 dir = hitOne.rTrans.position - hitGoundPos;
                    if (_hitPfb.loaded != null)
                    {
                        Game_ExFunc.instFxHit(_hitPfb.loaded, hitOne, role, null);
                    }
                    bool isHit = Game_RoleSkill.onHit(role, hitOne, skill,  subDamage, dir);
                    if (!hasHit)
                    {
                        hasHit = isHit;
                    }
                });

            });
        }
    }
}
