/*
 * Applies a skill's instant effect to a single target or to every role in an area around the
 * caster, or around a position from exData. With a skill radius under 0.01, fire calls hitSingle,
 * which requires the target to be within attack distance. Otherwise it gives checkArea a filter
 * and a hit callback. The filter keeps live roles, optionally only those inside an angle around
 * the caster's facing. The callback spawns a hit effect and applies the optional kill and buffs.
 * The shout sound plays first and the hit sound last, whether or not anything was hit.
 */
using UnityEngine;
using System;
using DG.Tweening;
using CommonCode;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_CheckArea : Game_RoleSkillEvt
	{
        [Header("是否为友好")]
        [SerializeField] bool _isFriendly = true;
        [Header("是否为秒杀")]
        [SerializeField] bool _isKill = false;
        [Header("是否为加Buff")]
        [SerializeField] bool _isAddBuff = false;
        [SerializeField] RefGameObject[] _buffs = null;
        [Header("击中特效")]
        [SerializeField] KeyRefGameObj[] _hitFx = null;
        [Header("检测体积大小使用技能范围")]
        [SerializeField] bool _limitBound = true;
        [Header("范围夹角度")]
        [SerializeField] float _checkAngle = 0;

        /// <summary>
        /// When set, the centre is the first exData value, with the caster's position passed to
        /// getVal as the fallback.
        /// </summary>
        [SerializeField] bool _useExDataPos = false;

        [Header("-audio-")]
        [SerializeField] Game_RoleAudio _sndHit;
        [SerializeField] Game_RoleAudio _sndShout;

        public override void fire( string key, Game_Role caster, Game_Role target, Game_RoleSkill skill, params object[] exData )
        {
            if( caster == null ) return;

            Ex.fmod_play( _sndShout, caster, Vector3.zero, null );

            float effRadius = Ex.getProp( skill.rRunData, eRoleSkillPropType.radius, _limitBound );

            Vector3 hitGoundPos = caster.rTrans.position;
            if( _useExDataPos )
            {
                hitGoundPos = exData.getVal( 0, hitGoundPos );
            }

            if( effRadius < 0.01f )
            {
                hitSingle( caster, target, skill );
            }
            else
            {
                System.Func<Game_Role, bool> checkFn = ( Game_Role hitOne ) =>
                {
                    if( hitOne == null ) return false;
                    if( !hitOne.rIsAlive ) return false;

                    bool check = false;
                    // An angle of 0.1 or less turns the angle test off, so every live role passes.
                    if( _checkAngle > 0.1f )
                    {
                        check = Game_ExFunc.CheckAngleBetween( hitGoundPos, hitOne, caster.rwDir, _checkAngle );
                    }
                    else
                    {
                        check = true;
                    }

                    return check;
                };

                Action<Game_Role, Game_Role[]> hitFn = ( Game_Role hitOne, Game_Role[] hitList ) =>
                {
                    // The full hit count is passed for every role hit in this check.
                    skill.getOverlapDamage( hitList.Length );

                    Vector3 toDir = hitOne.rTrans.position - hitGoundPos;
                    if( toDir == Vector3.zero )
                        toDir = caster.rwDir;

                    //特效
                    if( hitOne != caster )
                    {
                        // Without configured hit effects the skill's own hit effect is used;
                        // otherwise one entry is picked at random.
                        RefGameObject fxPfb = _hitFx.Length == 0 ? skill.getRepHitFx() : _hitFx.randGet()._val;
                        if( fxPfb.loaded != null )
                            Game_ExFunc.instFxHit( skill.getRepFx(fxPfb).loaded, hitOne, caster );
                        
                        CheckKill( caster, hitOne );
                        CheckAddBuff( caster, hitOne, skill );
                    }
                };

                // The negated _isFriendly is passed as checkArea's last argument.
                skill.checkArea( caster, effRadius, hitGoundPos, checkFn, hitFn, !_isFriendly );
            }

            Ex.fmod_play( _sndHit, caster, Vector3.zero, null );
        }

        float getAtkDis( Game_Role caster, Game_Role target, Game_RoleSkill skill )
        {
            // Example: skill atkDis 2 plus radius 1 gives 3; adding collider sizes 0.5 and 0.5
            // makes 4, which isOutDis compares as a squared distance of 16.
            float atkDis = Ex.getProp( skill.rRunData, eRoleSkillPropType.atkDis, true ) +
                                Ex.getProp( skill.rRunData, eRoleSkillPropType.radius, true );
            // A skill with no range of its own falls back to the caster's atkDis stat.
            if( atkDis <= 0.1f )
                atkDis = Ex.getProp( caster.getFData(), eRolePropType.atkDis, caster );

            atkDis += caster.rMisc._colSize + target.rMisc._colSize;
            // The result is never below 1.
            return Mathf.Max( 1, atkDis );
        }

        bool isOutDis( Game_Role caster, Game_Role target, Game_RoleSkill skill )
        {
            Vector3 dir = target.rTrans.position - caster.rTrans.position;
            dir.y = 0;
            // The squared distance on the ground plane avoids a square root; height difference is
            // ignored.
            float dis = dir.sqrMagnitude;
            float atkDis = getAtkDis( caster, target, skill );

            return dis > atkDis*atkDis;
        }

        void hitSingle( Game_Role caster, Game_Role target, Game_RoleSkill skill )
        {
            // A missing or out-of-range target gets no kill and no buff.
            if( target == null || isOutDis( caster, target, skill ) ) return;

            RefGameObject fxPfb = _hitFx.Length == 0 ? skill.getRepHitFx() : _hitFx.randGet()._val;

            CheckKill( caster, target );

            CheckAddBuff( caster, target, skill );
        }

        void CheckKill( Game_Role caster, Game_Role target )
        {
            if( !_isKill ) return;

            // HP is set to 0, the role is killed with an upward direction, and the kill event is
            // raised with zero damage and any damage type.
            Ex.setProp( target.getFData(), eRolePropType.rtHp, 0 );
            target.kill( Vector3.up );

            Game_Event.onRoleKilled( caster, target, 0, eDamageType.anyType );
        }

        void CheckAddBuff( Game_Role caster, Game_Role target, Game_RoleSkill skill )
        {
            if( !_isAddBuff ) return;

            // Each configured buff is added, with the caster and the skill as its source.
            foreach( RefGameObject buff in _buffs )
            {
                target.addBuff( buff.loaded, caster, skill );
            }
        }
	}
}
