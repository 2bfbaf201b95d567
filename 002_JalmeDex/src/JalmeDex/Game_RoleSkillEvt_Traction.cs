/*
 * Drops a pull field at a point toward the target and, for _time seconds, periodically catches
 * opposing roles within the skill radius. Each caught role is lifted and dragged to the field's
 * center by a tween whose speed depends on its body mass. When the duration ends, or the component
 * is destroyed first, the shared end handler stops the effect and tweens and drops the held roles
 * with a height-scaled fall.
 */
using CommonCode;
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;

namespace JalmeDex {
	[Serializable]
	public class speed {
		public float _S;
		public float _M;
		public float _L;
		public float _XL;
		public float _Huge;
	}

	public class Game_RoleSkillEvt_Traction : Game_RoleSkillEvt {
		[SerializeField]
		RefGameObject _fxPfb = null;
		[SerializeField]
		float _time = 0.0f;
		[SerializeField]
		float _fallTime = 0.5f;
		[SerializeField]
		private speed speedCfg;
		[SerializeField]
		float checkInv = 0.5f;

		[SerializeField]
		private CommonCode.ValMinMax _heightOffset;
        private const float _disFromCaster = 6f;

		Action _onDestroy = null;

		public override void fire( string key, Game_Role caster, Game_Role target, Game_RoleSkill skill,
			params object[] exData ) {
			StartCoroutine( coTraction( caster, target, skill ) );
		}

        private Vector3 getFxPos( Game_Role caster, Game_Role target, Game_RoleSkill skill ) {
            var casterPos = caster.rTrans.position;
            if ( target == null ) {
                //如果没有目标,优先在施法者方向6米，撞到阻挡后，停止
                var destPos = casterPos + caster.rwDir * _disFromCaster;

                return Game_ExFunc.findLineBlockedPos(casterPos, Game_ExFunc.fitOnTerrain(destPos), 1f);
            } else {
                //如果有目标
                var targetPos = target.rTrans.position;
                var dirvec = targetPos - casterPos;
				dirvec.y = 0f;

				var disFromCaster = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis, true);
				// Squared lengths are compared to avoid a square root. With atkDis 5 and the
				// target 8 away horizontally, the point is placed 5 along the direction and pulled
				// back to the first block.
				if( disFromCaster*  disFromCaster < dirvec.sqrMagnitude ) {
                    var destPos = casterPos + dirvec.normalized * disFromCaster;
                    return Game_ExFunc.findLineBlockedPos(casterPos, Game_ExFunc.fitOnTerrain(destPos), 1f);
                }
                // A target within range is used directly, without a block check.
                return Game_ExFunc.fitOnTerrain(targetPos);
            }
        }


        private IEnumerator coTraction( Game_Role caster, Game_Role target, Game_RoleSkill skill ) {

			float radius = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius, true);

            Vector3 fxPos = getFxPos(caster, target, skill);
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
			// Shared by normal completion and OnDestroy, so roles held by the pull are released
			// even if the component is destroyed mid-pull.
			Action onEnd = () => {
				if(fx != null ) {
					fx.end();
                }
                for( int i=0; i<tweenerList.Count; i++) {
					if(tweenerList[i]!=null ) {
						tweenerList[i].Kill(false);
						tweenerList[i] = null;
					}
                }
				foreach(var one in targetList ) {
					// Roles no longer frozen are skipped. The others lose the pull freeze and get
					// a fly freeze as a fall: _fallTime 0.5 at world height 2 with a max offset of
					// 4 gives 0.25 seconds.
					if ( one == null || !one.rIsAlive || 
						!one.isActiveAndEnabled || 
						 one.rFreezeStatus == eRoleFreezeType.none ) {
						continue;
					}
					one.freeze( skill, eRoleFreezeType.forceEx, false, this );
					var heightCur = one.transform.position.y;
					var fallTimeCur = _fallTime * (heightCur/_heightOffset._max);
                    one.freeze( skill, eRoleFreezeType.fly, true, new Vector3( 0, 0, 0 ),
						fallTimeCur, 0.0f, true, null, false );
				}
			};
			_onDestroy += onEnd;
			// A check runs only once timeStamp exceeds checkInv, so the first catch comes after
			// that interval. The check frame resets timeStamp without adding to it.
			while( time < _time ) {
				time += Time.deltaTime;
				yield return null;
                if ( timeStamp > checkInv ) {
					timeStamp = 0f;
					Vector3 fxCurPos = fxPos;
					Game_Role[] checkList = skill.getTargetListByArea(Game_ExFunc.getOppositeLayerE(caster), radius, fxCurPos );
					if ( checkList.Length > 0 ) {
						foreach ( var hitOne in checkList ) {
							// Roles already frozen by anything, including an earlier check of this
							// pull, are skipped, so each role is caught once.
							if ( hitOne == null || !hitOne.rIsAlive || hitOne.rFreezeStatus != eRoleFreezeType.none ) {
								continue;
							}
							hitOne.freeze( skill, eRoleFreezeType.forceEx, true, this );
							if ( hitOne.rForceAffector != this ) {
								continue;
							}
							targetList.Add( hitOne );
							Vector3 origPos = hitOne.transform.position;
							var dis = (fxPos-origPos).magnitude;
							var lifeTime = dis/getSpeed( hitOne );
							var initHight = origPos.y;
							// While moving to the center, the role rises linearly from its start
							// height to a random height within _heightOffset above it.
							var finalHeight = _heightOffset.RandVal + initHight;
							hitOne.changeAni( hitOne.getBaseAni( eAniTypeBase.hitFly ), true, true );
							Tweener lifeTween = null;
							lifeTween = DOTween.To( () => 0.0f, ( float val ) => {
								if ( hitOne == null || !hitOne.rIsAlive ) {
									lifeTween.Kill();
									lifeTween = null;
								}
								var posCur = origPos + ( fxPos - origPos ) * val;
								posCur.y = initHight + ( finalHeight - initHight ) * val;

								Game_TileMap_Grid posOccupyGrid = Game_TileMap.getStandGrid( posCur );
								// Grounded roles, with a fly height under 0.1, only move onto
								// points over an unblocked grid and otherwise hold their last
								// position. Flying roles move freely.
								if(hitOne.rMisc._flyHeight.x < 0.1f ) {
									if ( posOccupyGrid != null && !Ex.isBlocked( posOccupyGrid ) ) {
										hitOne.transform.position = posCur;
									}
								} else {
									hitOne.transform.position = posCur;
								}
								

							}, 1, lifeTime );
							tweenerList.Add( lifeTween );
						}
					}
				}else {
					timeStamp += Time.deltaTime;
				}
			}
			// Removed before the direct call, so OnDestroy cannot run the handler a second time.
			_onDestroy -= onEnd;
			onEnd();
		}

		private float getSpeed( Game_Role target ) {
			switch( target.rMisc._mass ) {
				case eRoleBodyMass.S: {
					return speedCfg._S;
                }
				case eRoleBodyMass.M: {
					return speedCfg._M;
                }
				case eRoleBodyMass.L: {
					return speedCfg._L;
                }
				case eRoleBodyMass.XL: {
					return speedCfg._XL;
                }
				case eRoleBodyMass.H: {
					return speedCfg._Huge;
                }
			}
			// A mass that matches no case falls back to a speed of 1.
			return 1;
        }
        private void OnDestroy() {
			if ( _onDestroy != null ) _onDestroy();
		}
	}
}
