/*
 * A channelled "hold" skill: pressing starts the role's action, which runs coAction, and the skill
 * keeps going while the key is held and mana lasts. Releasing the key clears _keepAction, unless
 * _aiTime is set, in which case the loop instead stops by itself after that many seconds. coAction
 * plays a ready clip, then a looping clip, then an end clip, firing "run", "ready", "done" and
 * "end" events on the way. stopAction resets the cooldown when the skill finishes.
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
	public class Game_RoleSkill_HoldSkillGeneric : Game_RoleSkill{
		[SerializeField] string _clipReady;
		[SerializeField] string _clipName; //循环
		[SerializeField] string _clipEnd;

		[SerializeField] float _readyTimeScale = 1f;
		/// <summary>
		/// Seconds between firings of the _key events, divided by the animation scale: 0.5 at scale
		/// 2 fires every 0.25s.
		/// </summary>
		[SerializeField] float _checkInv = 0.5f;
		/// <summary>
		/// Space-separated event names, each fired once per check interval.
		/// </summary>
		[SerializeField] string _key;

		/// <summary>
		/// Above 0.001 this is a fixed channel length, and key release no longer ends the loop.
		/// </summary>
		[SerializeField] float _aiTime;
		[SerializeField] RefGameObject _hintFxPfb;
		
		
		Game_Fx _hintFx;

		bool _keepAction;
		public override bool isActionSkill(){
			return true;
		}

		protected void Update(){
			updateCd();
		}

		/// <summary>
		/// A skill triggered from a form is always allowed; the prop, cooldown and mana checks only
		/// gate manual presses.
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

		public override bool use(bool isKeyDown = true, params object[] msgData){
			if (getFormType() != eRoleSkill_FormType.none){
				if (!_role.action(this, null)){
					return false;
				}
				
				return true;
			}

			// Key release returns false and only clears the hold flag, so coAction's loop exits on
			// its next frame.
			if (isKeyDown){
				var target = _role.rAi != null ? _role.rAi.rwTarget : null;
				if (!checkUseCondition(target)){
					return false;
				}
				if (!_role.action(this, target)){
					return false;
				}
				return true;
			}
			else{
				if (_aiTime < 0.001f){
					_keepAction = false;
				}
			}

			return false;
		}
		
		public override IEnumerator coAction(Game_Role target)
		{
			_keepAction = true;
			
			this.fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");
			if (this._hintFxPfb.loaded){
				var atkDis = this.rRunData.getProp(eRoleSkillPropType.atkDis, true);
				_hintFx = Game_ExFunc.instFx(this._hintFxPfb.loaded, _role.rTrans.position, atkDis).GetComponent<Game_Fx>();
			}
			
			if (_clipReady.isNotNull()){
				var track = _role.changeAni(_clipReady, false, false);
				if (track != null){
					track.TimeScale = _readyTimeScale;
					// The wait shrinks with speed: a 1.2s clip at scale 2 waits 0.6s.
					var duration = track.Animation.Duration / _readyTimeScale;
					track.Event += (trackEntry, e) => {
						// Spine event names may carry '#'-separated arguments; the first part is
						// the event key, and the whole array is passed along.
						var args = e.Data.Name.Split('#');
						this.fireEvts(args[0], _role, target, this, args);
						_role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
					};
					yield return new WaitForSeconds(duration);
				}
			}

			this.fireEvts("ready", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "ready");


			if (_clipName.isNotNull()){
				_role.changeAni(_clipName, true, false);
			}
			
			// Starts negative so the key events fire on the first looped frame.
			var checkTimeStamp = -1f;
			var aiTimeStamp = _aiTime;
			while (_keepAction){
				// Mana is checked and spent per frame, so a hold ends as soon as one frame's cost
				// can't be paid.
				if (!isManaOk(Glb.rGameDTime)){
					break;
				}
				costMana(Glb.rGameDTime);

				if (checkTimeStamp > 0){
					checkTimeStamp -= Glb.rGameDTime;
				}
				else{
					checkTimeStamp = _checkInv / getAniScale();
					if (_key.isNotNull()){
						var keyList = _key.Split(' ');
						foreach (var key in keyList){
							this.fireEvts(key, _role, target, this);
						}
					}
				}

				if (_aiTime > 0.001f){
					aiTimeStamp -= Glb.rGameDTime;
					if (aiTimeStamp < 0){
						break;
					}
				}
				yield return null;
			}

			if (_hintFx){
				_hintFx.selfEnd();
			}
			
			this.fireEvts("done", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "done");
			if (_clipEnd.isNotNull()){
				var track = _role.changeAni(_clipEnd, false, false);
				if (track != null){
					track.Event += (trackEntry, e) => {
						var args = e.Data.Name.Split('#');
						this.fireEvts(args[0], _role, target, this, args);
						_role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
					};
					// Unlike the ready clip, this wait uses the clip's unscaled duration.
					yield return new WaitForSeconds(track.Animation.Duration);
				}
			}

			stopAction(false);
		}

		public override void stopAction(bool isCancel){
			this.cdReset();
			if (_hintFx){
				_hintFx.selfEnd();
			}

			this.fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}
	}
}
