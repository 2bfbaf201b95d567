/*
 * Runs a rolling attack. After an optional start clip, the role moves each frame along its facing
 * direction. Move speed, animation time scale and, as options, body scale and hit radius each grow
 * linearly with elapsed roll time up to their caps. Running into a blocked grid reflects the
 * direction on one axis. The roll ends when a target is hit, roll time or mana runs out, or both
 * axes are blocked. On a hit, the role jumps back along a tweened arc. The end clip then plays
 * while the scale tweens back. _body and _initScale are set in coAction and read again in
 * stopAction.
 */
using System.Collections;
using CommonCode;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_RollAtk : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField]
		private float _rollInitSpeed;
		[SerializeField]
		private float _rollAcceleration;
		[SerializeField]
		private float _rollMaxSpeed;
		[SerializeField]
		private float _rollAnimaInitSpeed;
		[SerializeField]
		private float _rollAnimaAcceleration;
		[SerializeField]
		private float _rollAnimaMaxScale;
		[SerializeField]
		private float _rollTime;
		[SerializeField]
		private float _jumpMaxHeight;
		[SerializeField]
		private AnimationCurve _jumpHeightCurve;
		[SerializeField]
		private float _jumpMaxDistance;
		[SerializeField]
		private float _jumpSpeed;
		[SerializeField]
		private string _clipStart;
		[SerializeField]
		private string _clipEnd;
		[SerializeField]
		private string _clipMove;
		[SerializeField]
		private RefGameObject _hitFx;

		[Header("variant")]
		[SerializeField]
		private float _scaleMax;
		[SerializeField]
		private float _scaleInitSpeed;
		[SerializeField]
		private float _scaleAcceleration;
		[SerializeField]
		private float _radiusMax;
		[SerializeField]
		private float _radiusSpeed;
		[SerializeField]
		private float _radiusAcceleration;

		[Header("-audio-")]
		[SerializeField]
		private Game_RoleAudio _snd;

		/// <summary>
		/// Captured when coAction starts. stopAction and the end tween restore the body to this
		/// scale.
		/// </summary>
		private Vector3 _initScale;
		private Transform _body;
		private Game_Role _target;

		public override bool isActionSkill()
		{
			return true;
		}

		protected void Update()
		{
			updateCd();
		}

		public override bool canUse()
		{
			if(getFormType() != eRoleSkill_FormType.none) return true;

			if(Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f) return false;
			if(!isCdOK()) return false;
			if(!isManaOk()) return false;
			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if(getFormType() != eRoleSkill_FormType.none)
			{
				if(!_role.action(this, null))
					return false;
				return true;
			}

			if (isKeyDown)
			{
				Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
				// Unlike canUse, use fails without an AI target, and it caches that target for the
				// roll.
				if(target == null)
					return false;
				Target = target;
				return _role.action(this, Target);
			}

			return false;
		}

		public Game_Role Target
		{
			get
			{
				// A null or dead cached target is replaced by a global AI search, so the target
				// can change during the roll.
				if(_target == null || !_target.rIsAlive)
				{
					_target = _role.rAi.glbSearchTarget();
				}
				return _target;
			}
			set{ _target = value; }
		}

		public override IEnumerator coAction(Game_Role target)
		{
			_body = _role.rAni.transform;
			_initScale = _body.localScale;

			_role.faceTo(Target);

			float startAniTime = 0f;
			if(_clipStart.isNotNull())
			{
				startAniTime = _role.changeAni(_clipStart, false, false).Animation.Duration;
				fireEvts("run", _role, Target, this);
				_role.notify(new object[]{"msg_on_skillEvt", _role, Target, this, "run"});
				yield return new WaitForSeconds(startAniTime);
			}

			fireEvts("startRoll", _role, Target, this);

			Spine.TrackEntry rolltrack = null;
			if(_clipMove.isNotNull())
			{
				rolltrack = _role.changeAni(_clipMove, true, false);
				rolltrack.TimeScale = _rollAnimaInitSpeed;
			}

			// actionTime counts down from _rollTime, so (_rollTime - actionTime) is the elapsed
			// roll time that drives each growth formula below.
			float actionTime = _rollTime;
			bool hitTarget = false;

			_role.faceTo(Target);

			float currentScale = _initScale.x;
			float currentRadius = Ex.getProp(rRunData, eRoleSkillPropType.radius);

			while (!hitTarget)
			{
					// For example, an initial speed of 1 with acceleration 0.5 gives a time scale
					// of 2 after 2 seconds, limited by _rollAnimaMaxScale.
					float animaSpeed = _rollAnimaInitSpeed + (_rollTime - actionTime) * _rollAnimaAcceleration;
					if(animaSpeed > _rollAnimaMaxScale)
					{
						animaSpeed = _rollAnimaMaxScale;
					}
					// rolltrack stays null when _clipMove is empty, so the speed is only set when
					// there is a move clip.
					if(rolltrack != null)
						rolltrack.TimeScale = animaSpeed;

				// For example, an initial speed of 3 with acceleration 2 gives 6 units per second
				// after 1.5 seconds, capped at _rollMaxSpeed. The value is then clamped to at
				// least 0 and multiplied by game delta to get this frame's distance.
				float moveSpeed = _rollInitSpeed + (_rollTime - actionTime) * _rollAcceleration;
				if(moveSpeed > _rollMaxSpeed)
				{
					moveSpeed = _rollMaxSpeed;
				}
				moveSpeed = Mathf.Max(0, moveSpeed) * Glb.rGameDTime;

				// _scaleMax caps the growth rate, not the scale itself. The scale starts from
				// _initScale.x and is applied uniformly on all axes.
				if(_scaleMax > 0.001f)
				{
					float scaleSpeed = _scaleInitSpeed + (_rollTime - actionTime) * _scaleAcceleration;
					if(scaleSpeed > _scaleMax)
					{
						scaleSpeed = _scaleMax;
					}
					currentScale += scaleSpeed * Glb.rGameDTime;
					_body.localScale = Vector3.one * currentScale;
				}

				// The hit radius starts from the skill's radius prop and grows the same way, with
				// _radiusMax capping its growth rate.
				if(_radiusMax > 0.0001f)
				{
					float radiusSpeed = _radiusSpeed + (_rollTime - actionTime) * _radiusAcceleration;
					if(radiusSpeed > _radiusMax)
					{
						radiusSpeed = _radiusMax;
					}
					currentRadius += radiusSpeed * Glb.rGameDTime;
				}

				Vector3 moveVec = _role.rTrans.position + _role.rwDir * moveSpeed;
				// Probes the next position. A missing grid counts as blocked.
				Game_TileMap_Grid grid = Game_TileMap.getStandGrid(moveVec);
				if(grid == null || Ex.isBlocked(grid))
				{
					fireEvts("hitWall", _role, Target, this);

					// The move this frame is pulled back to the point where the line becomes
					// blocked and is then placed on the terrain.
					moveVec = Game_ExFunc.findLineBlockedPos(_role.transform.position, moveVec);
					moveVec = Game_ExFunc.fitOnTerrain(moveVec);

					// Tries the step with z removed. If that step is open, only z is blocked, so z
					// is flipped and y is zeroed. Otherwise it tries the step with x removed and
					// flips x. If both steps are blocked, the loop ends without a hit.
					Vector3 dirXY = _role.rwDir;
					dirXY.z = 0f;
					dirXY.Normalize();
					grid = Game_TileMap.getStandGrid(Game_ExFunc.fitOnTerrain(_role.rTrans.position + dirXY * moveSpeed));

					if(grid != null && !Ex.isBlocked(grid))
					{
						_role.rwDir = new Vector3(_role.rwDir.x, 0f, -_role.rwDir.z);
					}
					else
					{
						dirXY = _role.rwDir;
						dirXY.x = 0f;
						dirXY.Normalize();
						grid = Game_TileMap.getStandGrid(Game_ExFunc.fitOnTerrain(_role.rTrans.position + dirXY * moveSpeed));

						if(grid != null && !Ex.isBlocked(grid))
						{
							_role.rwDir = new Vector3(-_role.rwDir.x, 0f, _role.rwDir.z);
						}
						else
						{
							//左右前后都被by了, 不行了..
							break;
						}
					}
				}
					
				// The role still moves to the clamped point even in the frame that changes
				// direction.
				_role.rTrans.position = moveVec;

				hitTarget = isHitTarget(currentRadius);

				// Roll time and mana use Time.smoothDeltaTime, while movement uses Glb.rGameDTime.
				// Mana is checked before it is spent, so a frame that cannot be paid for ends the
				// roll without charging.
				actionTime -= Time.smoothDeltaTime;
				if(actionTime <= 0f || !isManaOk(Time.smoothDeltaTime))
				{
					break;
				}
				costMana(Time.smoothDeltaTime);
				yield return null;
			}

			if(hitTarget)
			{
				// The jump goes opposite to the facing direction, up to _jumpMaxDistance, and
				// stops where the line is blocked. For example, 4 units at a _jumpSpeed of 8 takes
				// 0.5 seconds.
				var destDir = new Vector3(-_role.rwDir.x, 0f, -_role.rwDir.z).normalized;
				var fallPos = destDir * _jumpMaxDistance + _role.transform.position;
				fallPos = Game_ExFunc.findLineBlockedPos(_role.transform.position, fallPos);

				var jumpTime = (fallPos - _role.transform.position).magnitude / _jumpSpeed;
				jump(jumpTime, fallPos);

				yield return new WaitForSeconds(jumpTime);
			}

			fireEvts("endRoll", _role, Target, this);

			// The end clip plays after every way the loop can end, whether a hit, a timeout, lack
			// of mana or both axes blocked.
			var evt = _role.changeAni(_clipEnd, false, true);

			if(_scaleMax > 0.00001f)
			{
				// Tweens the scale back to the start value over the length of the end clip.
				_body.transform.DOScale(_initScale, evt.Animation.Duration)
					.SetEase(Ease.Linear);
			}

			yield return new WaitForSeconds(evt.Animation.Duration);
			stopAction();
		}

		public override void stopAction(bool isCancel = false)
		{
			// cdReset is called only here and not in coAction, so the cooldown starts when the
			// action stops.
			_body.transform.localScale = _initScale;

			fireEvts("endRoll", _role, null, this);
			cdReset();
			fireEvts("end", _role, null, this, isCancel);
			_role.notify(new object[]{"msg_on_skillEvt", _role, null, this, "end"});
		}

		/// <summary>
		/// 目标是否在攻击范围内
		/// </summary>
		/// <returns><c>true</c> 是. <c>false</c> 否.</returns>
		/// <param name="radius">滚动半径</param>
		private bool isHitTarget(float radius)
		{
			// Null, dead and frozen roles are never hit.
			System.Func<Game_Role, bool> filterCheck = (hitOne) => 
			{
				if(hitOne == null || !hitOne.rIsAlive || hitOne.rFreezeStatus != eRoleFreezeType.none)
					return false;

				return true;
			};

			var hitTarget = false;
			// Runs once for each role hit. It spawns the hit effect if one is loaded, deals damage
			// from the atk prop and fires hitTarget. Any single hit sets the flag that ends the
			// roll.
			System.Action<Game_Role, Game_Role[]> onHit = (hitOne, hitList) => 
			{
				if(_hitFx.loaded != null) 
				{
					Game_ExFunc.instFxHit(_hitFx.loaded, hitOne, _role, null);
				}

				Game_RoleSkill.onHit(_role, hitOne, this, Ex.getProp(rRunData, eRoleSkillPropType.atk));
				fireEvts("hitTarget", _role, hitOne, this);
				hitTarget = true;
			};

			// The check area is centred on the role and uses the current grown radius.
			checkArea(_role, radius, _role.rTrans.position, filterCheck, onHit);
			return hitTarget;
		}

		private void jump(float time, Vector3 fallPos)
		{
			var curPos = _role.transform.position;

			// Tweens a value from 0 to 1 over the given time. x and z move linearly from the start
			// to fallPos. y is replaced by the curve times _jumpMaxHeight, so the height is
			// absolute rather than relative to the start position.
			DOTween.To(() => 0f, (float val) => 
			{
				var pos = curPos + (fallPos - curPos) * val;
				pos.y = _jumpMaxHeight * _jumpHeightCurve.Evaluate(val);

				_role.transform.position = pos;
			}, 1f, time); 
		}
	}
}
