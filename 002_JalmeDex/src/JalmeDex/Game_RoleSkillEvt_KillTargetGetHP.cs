/*
 * Acts as both a use condition and an event for a skill. canUse collects up to _targetNum living
 * monsters or summons within the skill's attack distance, leaving out immortal, damage-ignoring
 * and instant-death-proof ones, into _targetList. fire then kills every stored target, flies an
 * effect from each one back to the caster and, after the flight time, heals the caster by a share
 * of the targets' combined max HP. canUse must run before fire, because fire only reads the list
 * that canUse filled and does not clear it.
 */
using CommonCode;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace JalmeDex {
    public class Game_RoleSkillEvt_KillTargetGetHP : Game_RoleSkillEvt, IGame_RoleSkill_UseCondition {
        [SerializeField]
        private float _flyEndVal = 1;
        [SerializeField]
        private float _drainHpRate;
        [SerializeField]
        private float _increaseRate;
        [SerializeField]
        private RefGameObject _fxPfb;
        [SerializeField]
        private RefGameObject _fxPfb2;
        [SerializeField]
        private AnimationCurve _flySpeedCurve;
        [SerializeField]
        private float _flyHeight;
        [SerializeField]
        private AnimationCurve _flyHeightCurve;
        [SerializeField]
        private float _flyTime;
        [SerializeField]
        private int _targetNum = 1;
        [SerializeField]
        private bool _aliveCheck;

        private Game_Role _role;
        private Game_RoleSkill _skill;
        /// <summary>
        /// Shared between canUse and fire; it is cleared at the start of each canUse.
        /// </summary>
        private List<Game_Role> _targetList = new List<Game_Role>( 2 );

        private void Start() {
            _skill = GetComponent<Game_RoleSkill>();
            // The skill and its role are cached once, so canUse depends on Start having run.
            _role = _skill.rRole;
        }
        #region IGame_RoleSkill_UseCondition
        public bool canUse( params object[] rawData ) {
            _targetList.Clear();
            // A _targetNum of 0 or less collects nobody, so canUse always fails and pops the
            // no-target hint.
            int num = _targetNum;
            if ( num > 0 ) {
                List<Game_Role> targets = new List<Game_Role>();
                _skill.checkArea(
                    _role, _skill.rRunData.getProp( eRoleSkillPropType.atkDis ), _role.rTrans.position,
                    ( hitOne ) => {
                        if ( hitOne == null || !hitOne.rIsAlive )
                            return false;
                        if ( hitOne.rMisc._roleType != eRoleType.mon &&
                            hitOne.rMisc._roleType != eRoleType.summon )
                            return false;
                        if ( hitOne.rMisc._isImmortal || hitOne.rwIgnoreDamage )
                            return false;
                        if ( hitOne.rMisc._cantInstantDeathSkill )
                            return false;
                        return true;
                    },
                    ( hitOne, hitList ) => {
                        targets.Add( hitOne );
                    }, true
                );
                // Only the first _targetNum hits in the order checkArea reported are kept; with
                // _targetNum 1 and three candidates, only the first is stored.
                foreach ( var target in targets ) {
                    if ( num <= 0 )
                        break;
                    _targetList.Add( target );
                    --num;
                }
            }
            if ( _targetList.Count == 0 ) {
                Game_ExFunc.popHintMsg( "hint_noTarget", _role.rHitPos, default, default, _role );
                return false;
            }
            return true;
        }
        #endregion


        public override void fire( string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData ) {
            if ( Game_GlbRtData._gStopCalDamage ) return;
            if ( _targetList.Count > 0 ) {
                StartCoroutine( coGetHP( role, skill ) );
            }
        }

        private IEnumerator coGetHP( Game_Role role, Game_RoleSkill skill ) {
            float targetHP = 0;
            _targetList.ForEach( ( Game_Role target ) => {
                // eRolePropType.hp is the max HP value, read before processDead runs on the
                // target.
                targetHP += target.getFData().getProp( eRolePropType.hp, target );
                var startPos = target.transform.position;
                Game_Event.processDead( role, target, skill );
                var fxRef = skill.getRepFx( _fxPfb );
                Game_Fx fx = GameObject.Instantiate( fxRef.loaded, startPos, Quaternion.identity ).GetComponent<Game_Fx>();
                Vector3 backPos = role.rCenterPos;
                // The tween runs from 0 to _flyEndVal over _flyTime, so with the default 1 the
                // speed and height curves are sampled over 0 to 1.
                DOTween.To(
                    () => 0f,
                    ( val ) => {
                        if ( role != null ) {
                            // The end point follows the caster while it exists, so the effect
                            // homes in on a moving caster.
                            backPos = role.rCenterPos;
                        }
                        var pos = startPos + ( backPos - startPos ) * _flySpeedCurve.Evaluate( val );
                        // The height comes only from the curve and is not offset by the start or
                        // caster heights.
                        pos.y = _flyHeight * _flyHeightCurve.Evaluate( val );
                        fx.transform.position = pos;
                    },
                    _flyEndVal, _flyTime
                ).SetEase(Ease.Linear) .OnComplete( () => {
                    if ( fx != null )
                        fx.gameObject.safeDestory();
                } );
            } );
            // The heal waits for the flight time, so it lands about when the effects arrive.
            yield return new WaitForSeconds( _flyTime );
            // The optional second effect follows the caster's position for 0.5 s.
            if ( _fxPfb2.loaded != null ) {
                GameObject fxTemp = GameObject.Instantiate( _fxPfb2.loaded, role.rTrans.position, Quaternion.identity );
                DOTween.To(
                    () => 0f,
                    ( val ) => {
                        fxTemp.transform.position = role.rTrans.position;
                    }, 1, 0.5f );
            }

            // Heal example: targets with 200 and 300 max HP, drain 0.1, increase 0.05 and power 2
            // give 500 × (0.1 + 0.1) = 100 HP.
            float hp = targetHP * ( _drainHpRate + _increaseRate * skill.rRunData.getProp( eRoleSkillPropType.power ) );
            // this != null makes sure the component still exists after the wait before the caster
            // is healed.
            if ( hp > 0 && this != null ) {
                role.addRtHP( hp, false, true );
                // The number is shown as a signed whole number, for example 100.4 becomes "+100".
                string addHp = hp.ToString( "+#0;-#0" );
                Game_ExFunc.popRiseMsgHitHpRestore( addHp, role.rCenterPos, Vals.Inst._colorAddHp, default, role );
            }
        }

    }
}
