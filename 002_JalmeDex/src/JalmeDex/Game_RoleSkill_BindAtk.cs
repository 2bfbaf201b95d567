/*
 * Implements an action skill that sends a line of ground cast objects stepping toward a target. On
 * the first hit it binds the target with a hook, pulls it along a curved path into the caster's
 * mouth, damages it during an eating loop, and spits it out with a buff and a knockback. use
 * starts the role's action, which runs coAction. coAction moves through the eState stages and
 * keeps the target, the hook and the live tweens in fields. When stopAction is cancelled,
 * exceptionProcess reads _currentState to decide how to release the target and remove the hook.
 */
using UnityEngine;

using System;
using System.Collections;

using CommonCode;

using DG.Tweening;

namespace JalmeDex {
	public class Game_RoleSkill_BindAtk  : Game_RoleSkill {
		
		//-params-
		[Header("------")]
		[SerializeField] float						_atkTime;			//攻击时长
		[SerializeField] float						_atkInv;			//攻击间隔
		[SerializeField] float						_moveInv;			//移动间隔
		[SerializeField] float						_bindTime;			//禁锢时间
		[SerializeField] float						_eatingTime;		//吞噬时间
		[SerializeField] float						_pullTime;			//拉伸时间（从嘴部出来）
		[SerializeField] string 					_clipLoop;			//循环动画
		[SerializeField] string 					_clipEat;			//吞怪
		[SerializeField] string 					_clipEatLoop;		//吞怪循环
		[SerializeField] string 					_clipOut;			//吐怪
		/// <summary>
		/// Stored as a float but truncated to int when counting hits, so 2.7 gives two hits, while
		/// the interval divisor still uses 2.7.
		/// </summary>
		[SerializeField] float						_hitNum;			//攻击次数
		[SerializeField] RefGameObject				_bindFxPfb;			//伤害特效
		[SerializeField] RefGameObject				_bindCatchHookPfb;	//禁锢表现
		[SerializeField] RefGameObject				_hitFxPfb;			//击中特效
		[SerializeField] RefGameObject				_seedBuffPfb;		//种子buff
		[SerializeField] float						_flyTime;			//飞行时间（嘴部到植物）
		/// <summary>
		/// An absolute world y for the middle point of the pull path, not an offset.
		/// </summary>
		[SerializeField] float						_flyHeight;			//飞行高度
		[SerializeField] AnimationCurve				_flyCurve;			//飞行曲线
		/// <summary>
		/// An absolute world y for the start of the pull path, not a height above the caster.
		/// </summary>
		[SerializeField] float						_mouthHeight;		//嘴部高度
		/// <summary>
		/// The time from the start of the eat clip to the end of the flight; its difference from
		/// _flyTime decides which of the two coAction starts first.
		/// </summary>
		[SerializeField] float						_riseTime;			//吞怪时长
		//音效配置
		[Header("-audio-")]
		[SerializeField] Game_RoleAudio				_sndAppear;			//出现
		[SerializeField] Game_RoleAudio				_sndHit;			//命中
		[SerializeField] Game_RoleAudio				_sndEat;			//吞噬
		[SerializeField] Game_RoleAudio				_sndOut;			//吐出
		//-cache-
		Game_Role									_target;
		Transform									_bindHookTrans;		//藤条
		Spine.Unity.SkeletonAnimation				_bindHookAni;		

		/// <summary>
		/// Both are killed on cancel: _tween1 drives the hook's fall and later the pull into the
		/// mouth, and _tween2 pins the target to the hook bone.
		/// </summary>
		Tweener										_tween1;
		Tweener										_tween2;

		/// <summary>
		/// The stages of coAction; exceptionProcess maps each stage to its own way of undoing the
		/// bind.
		/// </summary>
		enum eState {
			none = 0,
			bindTarget = 1,
			bindFall = 2,
			riseTarget = 3,
			moveTarget = 4,
			eatTarget = 5,
			atkTarget = 6,
			outTarget = 7,
		}
		eState										_currentState = eState.none;
		/// <summary>
		/// The scale given back to the target, which is shrunk to zero while it is swallowed.
		/// </summary>
		Vector3										_roleScale = Vector3.one;	//缩放还原

		protected void Update() {
			updateCd();
		}		
		
		//-virtual-
		public override bool isActionSkill() { return true; }
		/// <summary>
		/// A nonzero form type skips the prop, cooldown and mana checks; otherwise a
		/// disableActionSkill value above 0.5 blocks the skill.
		/// </summary>
		public override bool canUse() {
			if(getFormType() != eRoleSkill_FormType.none) {
				return true;
			}

			if(Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f) { return false; }
			if(!isCdOK()) { return false; }
			if(!isManaOk()) { return false; }
			return true;
		}
		/// <summary>
		/// Outside a form, only a key-down press acts, and it always aims at the level's player;
		/// the method returns false when there is no player.
		/// </summary>
		public override bool use(bool isKeyDown, params object[] msgData) {
			if(getFormType() != eRoleSkill_FormType.none) {
				if(!_role.action(this)) { return false; }
				return true;
			}

			if(isKeyDown) {
				var target = Game_Level.rwInst.rPlayer;
				if(target == null) { return false; }
				return _role.action(this, target);
			}
			return false;
		}
		//-logic-
		public override IEnumerator coAction(Game_Role target) {
			// Mana and cooldown are spent at the start, so a skill that misses still costs both.
			costMana();
			cdReset();
			if(CommonCode.Ex.isNotNull(_clipLoop)) {
				_role.changeAni(_clipLoop);
				fireEvts("run", _role, target, this);
				_role.notify("msg_on_skillEvt", _role, target, this, "run");
			}

			bool hitTarget = false;
			// Every spawned cast object shares this handler; the flag lets only the first hit
			// count, and that hit also ends the spawn loop below.
			Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> hitFunc = (Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamag) => {
				if(hitTarget) { return; }
				//音效
				Ex.fmod_play(_sndHit, _role);
				hitTarget = true;
			};

			//生成区域
			float atkTimeStamp = _atkTime;
			float atkInvStamp = -1f;
			var lastPosition = _role.rTrans.position;
			while(atkTimeStamp > 0f && !hitTarget) {
				if(atkInvStamp > 0f) {
					atkInvStamp -= Glb.rGameDTime;
				}
				else {
					atkInvStamp = _atkInv;
					//没有敌人
					if(target == null || !target.rIsAlive) { break; }					

					// Zeroing y keeps each step flat; once the point reaches the target's spot,
					// the normalized direction is zero and the point stops moving.
					var faceDir = target.rTrans.position - lastPosition;
					faceDir.y = 0f;
					var targetPos = lastPosition + faceDir.normalized * _moveInv;
					lastPosition = targetPos;

					var grid = Game_TileMap.getStandGrid(targetPos);
					if(grid != null && !Ex.isBlocked(grid)) {
						Ex.fmod_play(_sndAppear, _role);

						var obj = GameObject.Instantiate(_bindFxPfb.loaded, Game_ExFunc.fitOnTerrain(targetPos), Quaternion.identity).GetComponent<Game_CastObj>();	
						obj._evtHit += hitFunc;	
						obj.init(_role, null, this, Vector3.zero);						
						_role.notify("msg_on_castObj", _role, null, this, obj);
					}
				}
				atkTimeStamp -= Glb.rGameDTime;
				yield return null;
			}
			if(hitTarget) {
				_target = target;
				
				_roleScale = Vector3.one;
				
				target.freeze(this, eRoleFreezeType.forceEx, true, this);
				// The bind goes ahead only if this skill became the target's force affector;
				// otherwise the hit falls through to a normal stop.
				if(target.rForceAffector == this) {
					_currentState = eState.bindTarget;

					//被击
					float hitTime = 0.3f * _bindTime;
					var fallTime = _bindTime - hitTime;
					target.changeAni(target.getBaseAni(eAniTypeBase.hitFly));
					yield return new WaitForSeconds(hitTime);
					if(target == null || !target.rIsAlive) { stopAction(true); yield break; }

					_bindHookTrans = GameObject.Instantiate(_bindCatchHookPfb.loaded).transform;
					_bindHookAni = _bindHookTrans.GetChild(0).GetComponent<Spine.Unity.SkeletonAnimation>();
					var targetPos = target.rTrans.position;
					// The hook drops from 15 to 5 units above the target, and the grab starts at
					// 80% of the fall so it overlaps the fall's end.
					var moveEndPos = targetPos;moveEndPos.y += 5f;
					var moveStartPos = targetPos;moveStartPos.y += 15f;
					_bindHookTrans.position = moveStartPos;
					_currentState = eState.bindFall;
					_tween1 = DOTween.To(() => { return 0f; }, (val) => {
						var pos = moveStartPos + (moveEndPos - moveStartPos) * val;
						_bindHookTrans.position = pos;
					}, 1f, fallTime).OnComplete(() => { _tween1 = null; });
					yield return new WaitForSeconds(fallTime * 0.8f);
					if(target == null || !target.rIsAlive) { stopAction(true); yield break; }

					//禁锢目标
					var bindEntry = _bindHookAni.state.SetAnimation(0, "zhua", false);
					_currentState = eState.riseTarget;
					_tween2 = DOTween.To(() => { return 0f; }, (val) => {
						if(target == null || !target.rIsAlive) {
							_tween2.Kill(false);_tween2 = null;
							stopAction(true);
							return;
						}
						var pos = _bindHookAni.skeleton.FindBone("atk");
						target.rTrans.position = _bindHookAni.transform.TransformPoint(new Vector3(pos.WorldX, pos.WorldY, 0f));
					}, 1f, bindEntry.Animation.Duration).OnComplete(() => { _tween2 = null; });
					yield return new WaitForSeconds(bindEntry.Animation.Duration);
					if(target == null || !target.rIsAlive) { stopAction(true); yield break; }

					// Parenting makes the hook travel with the target along the flight path.
					_bindHookTrans.parent = target.rTrans;
				
					//拉目标
					var targetPos1 = target.rTrans.position;
					var startPos = _role.rTrans.position;startPos.y = _mouthHeight;	//从嘴部开始
					// tarDis is taken before y is zeroed, so the middle point lies half the full
					// 3D distance along the flat direction, raised to _flyHeight; the target flies
					// through it to the mouth.
					Vector3 endFlatPos = targetPos1 - startPos;
					//移动向量
					var tarVec = endFlatPos;				
					var tarDis = tarVec.magnitude;
					tarVec.y = 0f;
					//中间点位
					var middlePos = startPos + tarVec.normalized * 0.5f * tarDis;
					middlePos.y = _flyHeight;
					Vector3[] pathList = new Vector3[]{middlePos, startPos};
					// Lines up the end of the flight with _riseTime after the eat clip starts.
					// With fly 1 and rise 1.5 the gap is -0.5, so the clip starts, the flight
					// begins 0.5 s later and lands at 1.5. With fly 2 and rise 0.5 the flight
					// starts first and the clip follows 1.5 s later.
					var timeGap = _flyTime - _riseTime;

					if(timeGap < 0f) {
						timeGap = Mathf.Abs(timeGap);
						var clipTrack = _role.changeAni(_clipEat, false);
						// Each Spine event name is split on '#'; the first part is the key, and
						// all parts are passed along with it.
						clipTrack.Event += (trackEntry, e) => {							
							string[] args = e.Data.Name.Split('#');string key = args[0];
							fireEvts(key, _role, target, this, args);
							_role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
						};

						yield return new WaitForSeconds(timeGap);
						if(target == null || !target.rIsAlive) { stopAction(false); yield break; }

						_currentState = eState.moveTarget;
						// On arrival the hook is unparented and the target is hidden at zero
						// scale. The hook root jumps to the mouth bone while its model child is
						// put back at its old world position. For _pullTime the target and hook
						// root then follow the mouth, after which the hook plays its release clip,
						// rises 20 units over 3 seconds and is destroyed.
						target.rTrans.DOPath(pathList, _flyTime, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(_flyCurve).OnComplete(() => {
							if(!_role.rIsAlive) { return; }

							//音效
							Ex.fmod_play(_sndEat, _role);

							_bindHookTrans.parent = null;
							if(target == null || !target.rIsAlive) {
								stopAction(true);
								return;
							}
							target.rTrans.localScale = Vector3.zero;	//隐藏目标

							var bindModelTrans = _bindHookAni.gameObject.transform;
							var posStamp = bindModelTrans.position;
							_bindHookTrans.position = _role.getBonePos("zui");
							bindModelTrans.position = posStamp;
							_currentState = eState.eatTarget;
							_tween1 = DOTween.To(() => { return 0f; }, (val) => {
								var targetPos2 = _role.getBonePos("zui");
								//目标已死
								if(target == null || !target.rIsAlive) {
									_tween1.Kill(false);_tween1 = null;
									stopAction(true);
									return;
								}
								target.rTrans.position = targetPos2;
								_bindHookTrans.position = targetPos2;
							}, 1f, _pullTime).OnComplete(() => {
								_tween1 = null;
								_bindHookAni.state.SetAnimation(0, "zhua_fang", false);
								float targetHeight = _bindHookTrans.position.y + 20f;
								_bindHookTrans.DOMoveY(targetHeight, 3f).OnComplete(() => {
									Ex_GameObject.safeDestory(_bindHookTrans.gameObject);
								});
							});
						});
						// Waits out the rest of the eat clip, so this branch lasts exactly one
						// clip length from the clip's start.
						yield return new WaitForSeconds(clipTrack.Animation.Duration - timeGap);
					}
					else {
						_currentState = eState.moveTarget;
						// The same arrival and swallow sequence as the other branch, started
						// before the eat clip instead of after it.
						target.rTrans.DOPath(pathList, _flyTime, PathType.CatmullRom, PathMode.Full3D, 10).SetEase(_flyCurve).OnComplete(() => {
							if(!_role.rIsAlive) { return; }

							//音效
							Ex.fmod_play(_sndEat, _role);

							_bindHookTrans.parent = null;
							if(target == null || !target.rIsAlive) {
								stopAction(true);
								return;
							}
							target.rTrans.localScale = Vector3.zero;	//隐藏目标

							var bindModelTrans = _bindHookAni.gameObject.transform;
							var posStamp = bindModelTrans.position;
							_bindHookTrans.position = _role.getBonePos("zui");
							bindModelTrans.position = posStamp;
							_currentState = eState.eatTarget;
							_tween1 = DOTween.To(() => { return 0f; }, (val) => {
								var targetPos2 = _role.getBonePos("zui");
								//目标已死
								if(target == null || !target.rIsAlive) {
									_tween1.Kill(false);_tween1 = null;
									stopAction(true);
									return;
								}
								target.rTrans.position = targetPos2;
								_bindHookTrans.position = targetPos2;
							}, 1f, _pullTime).OnComplete(() => {
								_tween1 = null;
								_bindHookAni.state.SetAnimation(0, "zhua_fang", false);
								float targetHeight = _bindHookTrans.position.y + 20f;
								_bindHookTrans.DOMoveY(targetHeight, 3f).OnComplete(() => {
									Ex_GameObject.safeDestory(_bindHookTrans.gameObject);
								});
							});
						});
						yield return new WaitForSeconds(timeGap);

						var clipTrack = _role.changeAni(_clipEat, false);
						clipTrack.Event += (trackEntry, e) => {							
							string[] args = e.Data.Name.Split('#');string key = args[0];
							fireEvts(key, _role, target, this, args);
							_role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
						};
						yield return new WaitForSeconds(clipTrack.Animation.Duration);
					}
					if(CommonCode.Ex.isNotNull(_clipEatLoop)) {
						_currentState = eState.atkTarget;
						//目标已死
						if(target == null || !target.rIsAlive) {
							this.stopAction(true);
							yield break;
						}


						var clip3 = _role.changeAni(_clipEatLoop, true);
						// max(_hitNum, 1) keeps the divisor at least 1, so the interval is at most the
						// full loop length and the hits are spread over one loop.
						var hitInv = clip3.Animation.Duration / CommonCode.Ex.max(_hitNum, 1f);
						// Counts down from the truncated hit count, so a count of zero or less
						// gives no hits. Each hit spawns the effect at the target, calls onHit,
						// waits one interval, and cancels the skill if the target has died.
						for(int i = (int)_hitNum;i-- > 0;) {
							GameObject.Instantiate(_hitFxPfb.loaded, target.rHitPos, Quaternion.identity);
							Game_RoleSkill.onHit(_role, target, this, 0f, Vector3.up, null, null, null);

							yield return new WaitForSeconds(hitInv);
							//目标已死
							if(target == null || !target.rIsAlive) {
								this.stopAction(true);
								yield break;
							}
						}
					}
					if(CommonCode.Ex.isNotNull(_clipOut)) {
						_currentState = eState.outTarget;
						var clip2 = _role.changeAni(_clipOut, false);
						// Runs for every event the out clip raises: the target returns at the
						// mouth with its saved scale, gets the seed buff, is released from the
						// bind and is knocked away.
						clip2.Event += (trackEntry, e) => {
							if(target != null && target.rIsAlive) {
								//音效
								Ex.fmod_play(_sndOut, _role);

								_currentState = eState.none;
								target.rTrans.position = _role.getBonePos("zui");
								target.rTrans.localScale = _roleScale;
								//计算击飞方向
								var playerScreenPoint = Camera.main.WorldToScreenPoint(_role.rTrans.position);
								if(_role.rAni.skeleton.FlipX) {
									playerScreenPoint.x += 10f;
								}
								else {
									playerScreenPoint.x -= 10f;
								}
								Vector3 flyDir = (Camera.main.ScreenToWorldPoint(playerScreenPoint) - _role.rTrans.position).normalized;

								target.addBuff(_seedBuffPfb.loaded, _role, this);
								target.freeze(this, eRoleFreezeType.forceEx, false, this);
								target.freeze(this, eRoleFreezeType.fly, true, flyDir * 20f, 0.3f, 5f);
							}
						};
						yield return new WaitForSeconds(clip2.Animation.Duration);
					}
				}
			}
			// Reached after a miss, a timeout, a failed bind or a full run, always as a
			// non-cancelled stop.
			stopAction(false);
		}
		public override void stopAction(bool isCancel) {
			// Only a cancel runs the cleanup; both paths fire the end event with the cancel flag.
			if(isCancel) { exceptionProcess(); }
			
			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}

		//-method-
		void exceptionProcess() {
			// funcE detaches the hook, floats it up 30 units over 3 seconds and destroys it.
			Action funcE = () => {
				if(_bindHookTrans != null) {
					_bindHookTrans.parent = null;
					float targetHeight = _bindHookTrans.position.y + 30f;
					_bindHookTrans.DOMoveY(targetHeight, 3f).OnComplete(() => {
						Ex_GameObject.safeDestory(_bindHookTrans.gameObject);
					});
				}
			};
			// funcA restores the target's scale. Way 0 then releases the bind at once, way 1 eases
			// the target onto the terrain over 1 second before releasing it, and way 2 releases it
			// and knocks it along the caster's direction.
			Action<int> funcA = (way) => {
				if(_target != null) {		
					_target.rTrans.localScale = _roleScale;
					switch(way) {
					case 0:  _target.freeze(this, eRoleFreezeType.forceEx, false, this); break;
					case 1: {
							var tarPos = Game_ExFunc.fitOnTerrain(_target.rTrans.position);
							_target.rTrans.DOMove(tarPos, 1f).OnComplete(() => {
								_target.freeze(this, eRoleFreezeType.forceEx, false, this);
							});
						} 
						break;
					case 2: { 
							_target.freeze(this, eRoleFreezeType.forceEx, false, this);
							_target.freeze(this, eRoleFreezeType.fly, true, _role.rwDir * 20f, 0.3f, 5f);
						}break;
					}
				}
			};
			//clean
			if(_tween1 != null) { _tween1.Kill(false);_tween1 = null; }
			if(_tween2 != null) { _tween2.Kill(false);_tween2 = null; }
			// Before the hook exists, only the bind is released. While the hook holds or carries
			// the target, the hook is sent away and the target is set down. During eating or
			// spitting, the hook has already been let go and the target is thrown out.
			switch(_currentState) {
			case eState.none: break;
			case eState.bindTarget: { funcA(0); } break;
			case eState.bindFall: { funcE(); funcA(0); } break;
			case eState.riseTarget: 
			case eState.moveTarget: 
			case eState.eatTarget: { funcE(); funcA(1); } break;
			case eState.atkTarget: 
			case eState.outTarget: { funcA(2); } break;
			}
		}
	}
}
