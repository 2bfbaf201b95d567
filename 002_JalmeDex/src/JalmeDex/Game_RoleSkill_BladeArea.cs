/*
 * Spinning-blade aura that toggles on and off: each activation starts coRotBlades, or stops it if
 * it is already running. Activation comes from a named Spine animation event, or happens at once
 * when no clip is set. While the aura is active, it drains mana every frame and keeps the blade
 * effect on the caster. At an interval that shrinks with blade count and skill speed, it damages
 * every role in the radius. stopAction and OnDestroy hide the effect.
 */
using System.Collections;
using CommonCode;
using Spine;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkill_BladeArea : Game_RoleSkill {
		[Header("------")]
		[SerializeField]
		private string _clipName;
		[SerializeField]
		private string _clipEvtKey;
		[SerializeField]
		private RefGameObject _fxBlades;
		[SerializeField]
		private RefGameObject _fxHit;
		[SerializeField]
		private float _delayTime;
		[SerializeField]
		private float _checkInv = 1.3f;
		[SerializeField]
		private float _checkInvMin = 0.2f;
		[SerializeField]
		private float _checkInvPerBlade = 0.1f;
		[SerializeField]
		private int _minBladeNum = 3;

		[Header("-audio-")]
		[SerializeField]
		private Game_RoleAudio _sndHit;

		private Game_RoleSkill_BladeAreaFx _fx;
		private IEnumerator _coRotBlades;
		private bool _isActive;
		private Transform _trans;

		public override bool isActionSkill() { return true; }
		public override bool canUse() {
			if (getFormType() != eRoleSkill_FormType.none) return true;
			if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f) return false;
			// Mana is checked only while the aura is inactive, so a use while active can always
			// switch it off.
			if (!_isActive) {
				if (!isManaOk()) return false;
			}
			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData) {
			if (!isKeyDown) return false;
			// "ready" fires only on the press that turns the aura on, because the coroutine field
			// is null only then.
			if (_coRotBlades == null) fireEvts("ready", _role, null, this);
			return _role.action(this);
		}
		public override bool isActived() {
			return _isActive;
		}
		private void OnDestroy() {
			bladesOff();
		}

		public override IEnumerator coAction(Game_Role target) {
			if (_clipName.Length > 0) {
				var aniInst = _role.changeAni(_clipName);
				// The handler is attached to this animation instance and reacts only to the event
				// named _clipEvtKey. The coroutine itself just waits out the clip's full duration.
				aniInst.Event += (TrackEntry trackEntry, Spine.Event e) => {
					if (!e.Data.Name.Equals(_clipEvtKey)) return;

					if (_isActive) {
						stopAction(false);
						return;
					}

					StartCoroutine(_coRotBlades = coRotBlades());
					_isActive = true;
				};
				yield return new WaitForSeconds(aniInst.Animation.Duration);
			} else {
				if (_isActive) {
					stopAction(false);
				} else {
					StartCoroutine(_coRotBlades = coRotBlades());
					_isActive = true;
				}
			}
		}
		private IEnumerator coRotBlades() {
			if (_delayTime > 0.0001f) yield return new WaitForSeconds(_delayTime);
			fireEvts("run", _role, null, this);
			var casterPos = _role.rTrans.position;
			_role.getOppositeLayer();
			var checkStamp = 0.0f;
			var bladeNum = rRunData.getPropInt(eRoleSkillPropType.mul);
			// Worked example: _checkInv 1.3 minus 0.1 per blade with 5 blades gives 0.8. Dividing
			// by an animation scale of 2 gives 0.4. The result is then floored at _checkInvMin,
			// 0.2 by default.
			var checkInv = _checkInv - _checkInvPerBlade * bladeNum;
			calculateSkillSpd();
			checkInv /= getAniScale();
			checkInv = CommonCode.Ex.max(checkInv, _checkInvMin);
			while (true) {
				// Mana is charged per frame by game delta time. When it can no longer be paid,
				// stopAction stops this coroutine and clears the state.
				if (isManaOk(Glb.rGameDTime)) {
					costMana(Glb.rGameDTime);
				} else {
					stopAction(false);
					break;
				}
				bladesOn();
				// checkStamp starts at 0, so the first hit happens on the first frame. After that,
				// hits happen only once the countdown reaches zero.
				if (checkStamp > 0) {
					checkStamp -= Glb.rGameDTime;
					yield return null;
				} else {
					// The interval is recomputed on every hit, so changes to blade count or skill
					// speed take effect while the aura runs.
					bladeNum = rRunData.getPropInt(eRoleSkillPropType.mul);
					checkInv = _checkInv - _checkInvPerBlade * bladeNum;
					calculateSkillSpd();
					checkInv /= getAniScale();
					System.Action<Game_Role, Game_Role[]> onHit = (hitOne, hitList) => {
						Ex.fmod_play(_sndHit, _role);
						var hitDir = hitOne.rTrans.position - _role.rTrans.position;
						// Damage per target comes from getOverlapDamage, using the number of roles
						// caught in this hit.
						var defaultDamage = getOverlapDamage(hitList.Length);
						Game_RoleSkill.onHit(_role, hitOne, this, defaultDamage, hitDir, _fxHit);
					};
					//------
					checkInv = checkInv.max(_checkInvMin);
					checkStamp = checkInv;

					var skillRange = rRunData.getProp(eRoleSkillPropType.radius);
					_role.notify("msg_on_castSkill", _role, _role.rAi != null ? _role.rAi.rwTarget : null, this, _role.rwDir);
					checkArea(_role, skillRange, _role.rTrans.position, null, onHit);
					yield return null;
				}
			}
		}

		private void Awake() {
			_trans = transform;
		}
		/// <summary>
		/// Shows at least _minBladeNum blades, scaled to the skill radius. The first call only
		/// instantiates the effect hidden and returns, so the blades appear from the next frame.
		/// </summary>
		private void bladesOn() {
			var mul = rRunData.getPropInt(eRoleSkillPropType.mul);
			mul = CommonCode.Ex.max(mul, _minBladeNum);
			if (_fx == null) {
				var pfbInfo = getRepFx(_fxBlades);
				_fx = GameObject.Instantiate(pfbInfo.loaded).GetComponent<Game_RoleSkill_BladeAreaFx>();
				_fx.gameObject.to(false);
				return;
			} else {
				_fx.transform.localScale = Vector3.one * rRunData.getProp(eRoleSkillPropType.radius);
				_fx.gameObject.to(true);
			}
			_fx.rTrans.position = _role.rTrans.position;
			_fx.setBladeNum(mul, getAniScale());
		}
		private void bladesOff() {
			if (_fx != null) {
				_fx.gameObject.to(false);
			}
		}

		/// <summary>
		/// "end" always fires, but the state is cleared and the blades hidden only when the blade
		/// coroutine is running.
		/// </summary>
		public override void stopAction(bool isCancel) {
			fireEvts("end", _role, null, this, isCancel);
			//---
			if (_coRotBlades != null) {
				StopCoroutine(_coRotBlades);
				_coRotBlades = null;
				_isActive = false;
				bladesOff();
			}
		}
	}
}
