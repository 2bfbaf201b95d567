/*
 * Runs a held area skill that sends _num ground effects outward from a start point in evenly
 * spread directions and damages roles around each effect at fixed intervals. coAction plays the
 * start and loop clips, picks the start point and flight time, then moves the effects every frame
 * and checks for hits every _checkInv (scaled by animation speed), paying mana for each check. The
 * loop ends when the key is released, the flight time runs out, mana fails or the AI timeout calls
 * use(false). After that the effects end and the stop clip plays. stopAction resets the cooldown
 * and clears the damage-immunity flags set at the start.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;
using CommonCode;
using DG.Tweening;
using Sirenix.OdinInspector;
using Random = UnityEngine.Random;
using Spine;

namespace JalmeDex{
	public class Game_RoleSkill_HoldAreaMul : Game_RoleSkill
	{
		[SerializeField]
		string[] _castBone;
		[SerializeField] string _clipStart;		//入场动画
		[SerializeField] string _clipName;		//循环
		[SerializeField] string _clipStop;		//出场动画
		[SerializeField] eChooseTarget _fxPosStart;
		[SerializeField] RefGameObject _fxPfb;
		[SerializeField] float _ringInner;
		/// <summary>
		/// Seconds between hit checks before dividing by getAniScale(); the result is never below
		/// 0.1.
		/// </summary>
		[SerializeField] float _checkInv = 1;
		[SerializeField] bool _cantStop;
		[SerializeField]protected bool _reTargetOnEnd;

		[Header("-audio-")]
		[SerializeField] Game_RoleAudio _sndHit;

		[SerializeField]int _num = 1;
		[SerializeField]float _flySpd = 3;
		Game_Fx[] _fxList;
		Vector3[] _dirList;

		[Header("------")]
		private static IEnumerable _boneList = Const._boneList;

		/// <summary>
		/// Set through onMsg. When positive, coAction schedules use(false) after this many seconds
		/// so the hold ends on its own.
		/// </summary>
		private float _aiTimeOut = -1;
		private Tweener _aiTween;
		bool _keepAction;

		public override bool isActionSkill(){
			return true;
		}

		protected void Update(){
			updateCd();
		}

		/// <summary>
		/// A skill with a form type other than none skips the disable, cooldown and mana checks.
		/// </summary>
		public override bool canUse(){
			if (getFormType() != eRoleSkill_FormType.none){
				return true;
			}

			//手动按的时候
			if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f){
				return false;
			}
			if (!this.isCdOK()){
				return false;
			}
			if (!this.isManaOk()){
				return false;
			}
			return true;
		}

		/// <summary>
		/// A key release only clears _keepAction, which lets the running coAction loop leave and
		/// finish. It always returns false.
		/// </summary>
		public override bool use(bool isKeyDown = true, params object[] msgData){
			if (getFormType() != eRoleSkill_FormType.none){
				if (!_role.action(this, null)){
					return false;
				}
				return true;
			}

			if (isKeyDown){
				var target = _role.rAi != null ? _role.rAi.rwTarget : null;
				if (target == null){
					return false;
				}
				if (!_role.action(this, target)){
					return false;
				}
				return true;
			}
			else{
				_keepAction = false;
			}

			return false;
		}
		
		public override object onMsg(params object[] rawData){
			// Unity's overloaded equality makes a destroyed component compare equal to null, so
			// messages that reach a destroyed skill are ignored.
			if (this == null){
				return null;
			}
			var msg = rawData.getVal<string>(0, "");
			// Only a message whose first argument equals this object's name sets the AI timeout. A
			// missing second argument gives -1, which disables it.
			if (msg.Equals(this.name)){
				_aiTimeOut = rawData.getVal<float>(1, -1);
			}
			return null;
		}

		void aiTimeOutStop(){
			use(false);
		}
		
		protected void Start(){
			// The arrays are sized once from _num. Every later loop indexes them up to _num.
			_fxList = new Game_Fx[_num];
			_dirList = new Vector3[_num];
		}
		public override IEnumerator coAction(Game_Role target){
			_keepAction = true;
			// With _cantStop the role ignores damage and is stealthed until stopAction clears both
			// flags.
			if (_cantStop){
				_role.rwIgnoreDamage = true;
				_role.rwStealth = true;
			}
			
			if (_clipStart.isNotNull()){
				var track = _role.changeAni(_clipStart, false, false);
				yield return new WaitForSeconds(track.Animation.Duration);
			}

			if (_aiTimeOut > 0){
				_aiTween = CommonCode.Ex.delayCall(_aiTimeOut, ()=>{
					// stopAction and OnDestroy kill the tween and null it, so a callback that
					// fires late does nothing.
					if (_aiTween == null){
						return;
					}
					aiTimeOutStop();
				});
			}
			_role.changeAni(_clipName, true, true);
			yield return null;

			// The loop clip has already started one frame ago. A missing role or target stops the
			// skill here, without effects or mana cost.
			if (_role == null || target == null){
				stopAction(false);
				yield break;
			}

			var initPos = _role.rCenterPos;
			if (_fxPosStart == eChooseTarget.pick_target){
				initPos = target.rCenterPos;
			}
			// The first cast bone that the role has overrides both the role centre and the
			// pick_target position.
			for (int i = 0; i < _castBone.Length; i++){
				if (_role.hasBone(_castBone[i])){
					initPos = _role.getBonePos(_castBone[i]);
					break;
				}
			}

			var speed_x = this.rRunData.getProp(eRoleSkillPropType.speed_x, true);
			float atkDis = rRunData.getProp(eRoleSkillPropType.atkDis, true);
			// With atkDis 6, _flySpd 3 and speed_x 0.5, flyTime is 6 / 4.5 ≈ 1.33 s. The effects
			// move at that same speed, so they travel about atkDis.
			float flyTime = atkDis / (_flySpd * (1 + speed_x));

			var dir = target.rHitPos - initPos;
			dir.y = 0;
			dir.Normalize();
			_role.rwDir = dir;

			this.fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			float radius = rRunData.getProp(eRoleSkillPropType.radius, true);
			// With _num 4 the effects leave at 0, 90, 180 and 270 degrees around dir.
			float rotateY = 360.0f / _num;

            if (_fxPfb.loaded)
            {
				for (int i = 0; i < _num; i++)
                {
					_fxList[i] = Game_ExFunc.instFxAOE(this.getRepFx(_fxPfb).loaded, radius, initPos.fitOnTerrain(float.MinValue));
					_dirList[i] = dir.rotateY(i * rotateY);
				}
            }

			calculateSkillSpd();

			float checkStamp = 0;
			// The effects move on every frame. The interval only gates the hit check and the mana
			// cost below.
			while (_keepAction && flyTime > 0){
				flyTime -= Time.smoothDeltaTime;
				for (int i = 0; i < _num; i++)
				{
					if (!_fxList[i]){
						continue;
					}
					var fxPos = _fxList[i].rTrans.position + _dirList[i] * _flySpd * (1 + speed_x) * Glb.rGameDTime;
					fxPos = fxPos.fitOnTerrain(float.MinValue);
					_fxList[i].rTrans.position = fxPos;
				}
				
				if (checkStamp > 0){
					checkStamp -= Glb.rGameDTime;
					yield return null;
					continue;
				}
				
				// With _checkInv 1 and an animation scale of 2, checks run every 0.5 s.
				checkStamp = _checkInv / getAniScale();
				checkStamp = checkStamp.max(0.1f);
				
				// Each hit check pays mana. When it can't be paid, the loop ends early and the
				// normal ending runs.
				if (!isManaOk(-1)){
					break;
				}
				costMana(-1);
				_role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);
				
				foreach (var fx in _fxList)
				{
					if (!fx){
						continue;
					}
					var checkPos = fx.rTrans.position;
					// The check point sits radius*4 above the effect. hitHeight passed to onHit is
					// measured from this raised point.
					checkPos.y += radius * 4;
					float innerSize = radius * _ringInner;
					float sqrInnerSize = innerSize * innerSize;
					//检查每个fx的相关区域
					Func<Game_Role, bool> checkIfApply = (hitOne) => {
						if (hitOne == null || !hitOne.rIsAlive){
							return false;
						}
						// For rings, with radius 4 and _ringInner 0.5, roles within 2 units
						// horizontally of the centre are skipped. Values of 0.1 or below turn the
						// hole off.
						if (_ringInner > 0.1f){
							var checkOffset = hitOne.rTrans.position - checkPos;
							checkOffset.y = 0;
							if (checkOffset.sqrMagnitude < sqrInnerSize){
								return false;
							}
						}

						return true;
					};
					Action<Game_Role, Game_Role[]> afterHitCheck = (hitOne, hitCaches) => {
						_sndHit.fmod_play(_role);
						
						//范围技能可以伤害衰减
						float multDamage = getOverlapDamage(hitCaches.Length);
						var hitHeight = hitOne.rTrans.position - checkPos;
						onHit(_role, hitOne, this, multDamage, hitHeight);
					};
					
					checkArea(_role, radius, checkPos, checkIfApply, afterHitCheck, true);
				}
				yield return null;
			}

			// A normal ending ends the effects here, because stopAction(false) leaves them alone.
			endFx();

			this.fireEvts("end", _role, null, this);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");

			if (_clipStop.isNotNull()){
				var track = _role.changeAni(_clipStop, false, false);
				yield return new WaitForSeconds(track.Animation.Duration);
			}

			stopAction(false);
			
			if (_reTargetOnEnd && _role.rAi != null){
				_role.rAi.reTarget();
			}
		}
		void endFx(){
			foreach (var fx in _fxList)
			{
				if (fx){
					fx.end();
				}
			}
		}

		void OnDestroy(){
			this.endFx();
			if (_aiTween != null){
				_aiTween.Kill();
				_aiTween = null;
			}
		}

		/// <summary>
		/// Only a cancel ends the effects here, because coAction's own endFx is skipped when the
		/// skill is interrupted.
		/// </summary>
		public override void stopAction(bool isCancel){
			if (isCancel){
				this.endFx();
			}

			if (_cantStop){
				_role.rwIgnoreDamage = false;
				_role.rwStealth = false;
			}
			this.cdReset();
			this.fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
			if (_aiTween != null){
				_aiTween.Kill();
				_aiTween = null;
			}
		}
	}
}
