/*
 * Opens a force field centered on the target or the caster and, for _time seconds, periodically
 * pulls opposing roles within the skill radius straight to the center. The pull tweens take their
 * speed from _speedCurve across the field's lifetime. Pulled roles have their collider made a
 * trigger while moving. At the end, or if the component is destroyed first, the end handler stops
 * the effect and tweens, restores colliders and places each living role at the center.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

namespace JalmeDex {
	public class Game_RoleSkillEvt_TractionForceField : Game_RoleSkillEvt {
		[SerializeField]
		RefGameObject _fxPfb = null;
		[SerializeField]
		float _time = 0.0f;

		[SerializeField]
		float checkInv = 0.5f;

		[SerializeField]
		AnimationCurve _speedCurve;

		[SerializeField]
		eChooseTarget _posBase = eChooseTarget.pick_target;

		[SerializeField]
		bool _useGlbCoroutine = false;

		[SerializeField]
		bool _isForceTraction = false;

		Action _onDestroy = null;

		public override void fire( string key, Game_Role caster, Game_Role target, Game_RoleSkill skill,
			params object[] exData ) {
			// With _useGlbCoroutine set, the pull runs through Glb.startCo instead of this
			// component's own coroutine.
			if ( !_useGlbCoroutine ) {
				StartCoroutine( coTraction( caster, target, skill ) );
			}else {
				Glb.startCo( coTraction(caster,target,skill) );
            }
		}
		private IEnumerator coTraction( Game_Role caster, Game_Role target, Game_RoleSkill skill ) {
			eLayer layer = Game_ExFunc.getOppositeLayerE(caster);

			float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);
			// With pick_target the target must be non-null; any other choice centers the field on
			// the caster.
			Vector3 fxPos = _posBase == eChooseTarget.pick_target ? target.rTrans.position : caster.rTrans.position;
			Game_Fx fx = null;
			if ( _fxPfb.loaded != null ) {
				fx = Game_ExFunc.instFxAOE( skill.getRepFx(_fxPfb).loaded,
					radius,
					fxPos, null );
			}
			List<Game_Role> targetList = new List<Game_Role>();
			List<Tweener> tweenerList = new List<Tweener>();
			float time = 0.0f;
			float timeStamp = 0;
			Action onEnd = () => {
				if ( fx != null ) {
					fx.end();
				}
				for ( int i = 0; i < tweenerList.Count; i++ ) {
					if ( tweenerList[i] != null ) {
						tweenerList[i].Kill( false );
						tweenerList[i] = null;
					}
				}
				foreach ( var one in targetList ) {
					if ( one == null || !one.rIsAlive ) {
						continue;
					}
					one.GetComponent<Collider>().isTrigger = false;
					one.transform.position = fxPos;
				}
			};
			_onDestroy += onEnd;
			while ( time < _time ) {
				time += Time.deltaTime;
				yield return null;
				// While damage calculation is stopped, elapsed time still advances, because it is
				// added before the yield, but no new roles are caught.
				if ( Game_GlbRtData._gStopCalDamage ) {
					continue;
				}
				if ( timeStamp > checkInv ) {
					timeStamp = 0f;
					Game_Role[] checkList = skill.getTargetListByArea( layer,
						radius, fxPos );
					if ( checkList.Length > 0 ) {
						foreach ( var hitOne in checkList ) {
							// targetList makes each role pulled at most once per field.
							if ( hitOne == null || !hitOne.rIsAlive || targetList.Contains( hitOne ) ) {
								continue;
							}
							Vector3 origPos = hitOne.transform.position;
							var distance = (fxPos-origPos).magnitude;
							// Speed is sampled at the field's normalized age and stays fixed for
							// that role's tween. For example, a curve value of 4 pulls a role 8
							// away in 2 seconds.
							var lifeTime = distance/_speedCurve.Evaluate(time / _time);
							// Unless forced, the pull needs a forceEx freeze owned by this skill,
							// and roles held by another affector are skipped. Forced pulls move
							// roles without freezing them or changing their animation.
							if ( !_isForceTraction ) {
								hitOne.freeze( skill, eRoleFreezeType.forceEx, true, skill, false );
								if ( hitOne.rForceAffector != skill ) {
									continue;
								}
								hitOne.changeAni( hitOne.getBaseAni( eAniTypeBase.hitFly ), true, true );
							}
							// Only a role this field pulls is made a trigger; onEnd restores it.
							if ( hitOne.rMisc._col ) {
								hitOne.rMisc._col.isTrigger = true;
							}
							targetList.Add( hitOne );
							Tweener lifeTween = null;
							lifeTween = DOTween.To( () => 0.0f, ( float val ) => {
								if ( hitOne == null || !hitOne.rIsAlive ) {
									lifeTween.Kill();
									lifeTween = null;
								}
								var posCur = origPos + ( fxPos - origPos ) * val;
								// Roles that started within 0.1 of the center are not moved by the
								// tween.
								if(distance < 0.1f ) {
									return;
								}
								hitOne.transform.position = posCur;

							}, 1, lifeTime );
							tweenerList.Add( lifeTween );
						}
					}
				} else {
					timeStamp += Time.deltaTime;
				}
			}
			// Unsubscribing first keeps OnDestroy from running the end handler again.
			_onDestroy -= onEnd;
			onEnd();
		}
		private Vector3 getFxPos( Game_Role caster, Game_Role target, Game_RoleSkill skill ) {
			var casterPos = caster.rTrans.position;
			//如果有目标
			var targetPos = target.rTrans.position;
			var dirvec = targetPos - casterPos;
			dirvec.y = 0f;

			var disFromCaster = Ex.getProp( skill.rRunData, eRoleSkillPropType.atkDis, true );
			if ( disFromCaster * disFromCaster < dirvec.sqrMagnitude ) {
				var destPos = casterPos + dirvec.normalized * disFromCaster;
				return Game_ExFunc.findLineBlockedPos( casterPos, Game_ExFunc.fitOnTerrain( destPos ), 1f );
			}
			return Game_ExFunc.findLineBlockedPos( casterPos, Game_ExFunc.fitOnTerrain( targetPos ), 1f );

		}
		private void OnDestroy() {
			if ( _onDestroy != null ) _onDestroy();
		}

	}
}
