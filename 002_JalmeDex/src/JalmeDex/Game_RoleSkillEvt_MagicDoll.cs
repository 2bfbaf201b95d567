/*
 * Runs a gaze-charge control on the player while the caster role lives. A boss-enter message
 * starts a per-frame coroutine that keeps the arrow, rune and seal effects and a progress bar
 * anchored to the player. When the player faces the caster within _checkAngle and the caster lacks
 * the stop buff, chained delayed calls move the state from a start wait to a fill wait, then to a
 * control buff, then back. Turning away, or the stop buff, resets the state to inBack. Effects,
 * the bar and the pending delay are torn down when the loop ends or the component is destroyed.
 */
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using UnityEngine;

using CommonCode;

namespace JalmeDex {

	public class Game_RoleSkillEvt_MagicDoll : Game_RoleSkillEvt {
		enum eMagicState {
			inBack,
			inFace_start,
			inFace_fill,
			inCtrl
		}
		eMagicState _magicState = eMagicState.inBack;

		[SerializeField] RefGameObject _violetArrowFxPfb;
		[SerializeField] RefGameObject _glowArrowFxPfb;
		[SerializeField] RefGameObject _targetRuneFxPfb;
		[SerializeField] RefGameObject _casterRuneFxPfb;
		[SerializeField] RefGameObject _targetSealFxPfb;
		[SerializeField] RefGameObject _pfbUI;
		/// <summary>
		/// Seconds per stage. With the defaults 1, 2 and 5, the player must keep facing the caster
		/// for 3 seconds before control is applied, and control then holds the state for 5 seconds.
		/// </summary>
		[SerializeField] float _time_start = 1, _time_fill = 2, _time_ctrl = 5;
		[SerializeField] string _magicFire;

		[SerializeField] RefGameObject _addBuff;
		[SerializeField] float _checkAngle = 30;
		[SerializeField] RefGameObject _stopBuff;

		Game_Role _role;
		Game_Role _target;
		Game_RoleSkill _skill;
		Ui_3dWorld_ProgressBar _ui;
		Game_Fx _violetArrowFx;
		Game_Fx _glowArrowFx;
		Game_Fx _targetRuneFx;
		Game_Fx _casterRuneFx;
		Game_Fx _targetSealFx;

		/// <summary>
		/// Holds whichever delayed call is pending. Each stage replaces it, so one Kill cancels the
		/// chain at any point.
		/// </summary>
		Tweener _timeTween;

		void Start() {
			_skill = GetComponent<Game_RoleSkill>();
			_role = _skill.rRole;

			_role.addCell(this);
			_violetArrowFx = Game_ExFunc.instFx(_violetArrowFxPfb.loaded, Vector3.zero, 1).GetComponent<Game_Fx>();
			Ex_GameObject.to(_violetArrowFx.gameObject, false);

			_ui = Instantiate(_pfbUI.loaded).GetComponent<Ui_3dWorld_ProgressBar>();
			_ui.setFill(0);
			Ex_GameObject.to(_ui.gameObject, false);
		}

		public override object onMsg(params object[] rawData) {
			// Only the first argument is compared. Any other message does nothing, and null is
			// returned either way.
			var msg = CommonCode.Ex.getVal(rawData, 0, "");
			if(msg.Equals("msg_on_bossEnter"))
				StartCoroutine(coMagicDoll());

			return null;
		}

		IEnumerator coMagicDoll() {
			// Waits one frame at a time until the global _gStopCalDamage flag clears before the
			// loop begins.
			while(Game_GlbRtData._gStopCalDamage) {
				yield return null;
			}

			while(_role && _role.rIsAlive) {
				_target = Game_Level.rwInst.rPlayer;
				if(_target && _target.rIsAlive) {
					if(_ui.rwBaseTrans != _target.rTrans) {
						_ui.rwBaseTrans = _target.rTrans;
						Ex_GameObject.to(_ui.gameObject, true);
					}

					Ex_GameObject.to(_violetArrowFx.gameObject, _magicState != eMagicState.inCtrl);
					_target.showHintDir(_magicState != eMagicState.inCtrl, _target.rwDir);

					var dir = _role.rTrans.position - _target.rTrans.position;
					dir.y = 0;
					if(_casterRuneFx) {
						_casterRuneFx.rTrans.position = _role.getBonePos("atk2", 0);
						_casterRuneFx.setDir(-dir);
					}
					if(_targetRuneFx) 
						_targetRuneFx.rTrans.position = _target.rTrans.position;
					if(_targetSealFx)
						_targetSealFx.rTrans.position = _target.rTrans.position;

					_violetArrowFx.rTrans.position = _target.rTrans.position;
					_violetArrowFx.setDir(dir);

					if(_glowArrowFx) {
						_glowArrowFx.rTrans.position = _target.rTrans.position;
						_glowArrowFx.setDir(dir);
					}

					var frozen = false;   // 被复仇者冰冻无法进入发光状态
					if(_stopBuff.loaded != null) {
						frozen = _role.hasBuff(_stopBuff.rResName);
					}
					// Example: with _checkAngle 30, a player facing 40 degrees off the line to the
					// caster resets any charge, while 20 degrees keeps it or starts one.
					if(Vector3.Angle(_target.rwDir, dir) > _checkAngle || frozen) {
						// The reset also applies during inCtrl, so looking away ends the control
						// wait early. The pending delay is killed so no later stage fires.
						if(_magicState != eMagicState.inBack) {
							_ui.setFill(0);
							_magicState = eMagicState.inBack;
							if(_timeTween != null)
								_timeTween.Kill();
							_timeTween = null;

							if(_casterRuneFx)
								_casterRuneFx.selfEnd();
							if(_targetRuneFx)
								_targetRuneFx.selfEnd();
						}
					}
					else if(_magicState == eMagicState.inBack) {
						_magicState = eMagicState.inFace_start;
						_timeTween = CommonCode.Ex.delayCall(_time_start, () => {
							_magicState = eMagicState.inFace_fill;
							if(_targetRuneFx)
								_targetRuneFx.selfEnd();
							if(_casterRuneFx)
								_casterRuneFx.selfEnd();
							if(_glowArrowFx)
								_glowArrowFx.selfEnd();
							// Spawn points are only a start, because the per-frame loop moves both
							// runes to their tracked positions on the next frame.
							_targetRuneFx = Game_ExFunc.instFx(_targetRuneFxPfb.loaded, _role.getBonePos("atk2"), 1).
								GetComponent<Game_Fx>();
							_casterRuneFx = Game_ExFunc.instFx(_casterRuneFxPfb.loaded, _target.rTrans.position, 1).
								GetComponent<Game_Fx>();
							_glowArrowFx = Game_ExFunc.instFx(_glowArrowFxPfb.loaded, _target.rTrans.position, 1).
								GetComponent<Game_Fx>();
							_glowArrowFx.setDir(dir);
							_ui.setFill(1);

							_timeTween = CommonCode.Ex.delayCall(_time_fill, () => {
								_magicState = eMagicState.inCtrl;
								if(CommonCode.Ex.isNotNull(_magicFire))
									_skill.fireEvts(_magicFire, _role, _target, _skill);
								var buff = _target.addBuff(
									_addBuff.loaded, _role, _skill, 0, 0, true, false, 0, false, 
									(_) => {
										if(_targetSealFx) {
											_targetSealFx.end();
										}
									}
								);

								if(_targetSealFx)
									_targetSealFx.end();

								_targetSealFx = Game_ExFunc.instFx(_targetSealFxPfb.loaded, _target.rTrans.position, 1).
									GetComponent<Game_Fx>();
								_ui.setFill(0);

								// If addBuff returns nothing, the wait is 0 and the state falls
								// back to inBack almost at once, so a new charge can begin.
								var time = buff ? _time_ctrl : 0;
								_timeTween = CommonCode.Ex.delayCall(time, () => {
									_magicState = eMagicState.inBack;
								});
							});
						});
					}
				}
				yield return null;
			} // while
			endFx();
		}

		/// <summary>
		/// Runs both at loop end and from OnDestroy. Each reference is checked first, so a second
		/// call skips objects already destroyed.
		/// </summary>
		void endFx() {
			if(_target)
				_target.showHintDir(false, Vector3.zero);

			if(_violetArrowFx) 
				Ex_GameObject.safeDestory(_violetArrowFx.gameObject);
			if(_casterRuneFx) 
				Ex_GameObject.safeDestory(_casterRuneFx.gameObject);
			if(_targetRuneFx) 
				Ex_GameObject.safeDestory(_targetRuneFx.gameObject);
			if(_targetSealFx) 
				Ex_GameObject.safeDestory(_targetSealFx.gameObject);
			if(_glowArrowFx) 
				Ex_GameObject.safeDestory(_glowArrowFx.gameObject);
			if(_timeTween != null)
				_timeTween.Kill();
			if(_ui)
				Ex_GameObject.safeDestory(_ui.gameObject);
		}

		void OnDestroy() {
			if(_role)
				_role.removeCell(this);

			endFx();
		}
		
		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData) {
		}

	}
}
