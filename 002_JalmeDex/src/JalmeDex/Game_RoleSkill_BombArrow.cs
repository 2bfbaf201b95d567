/*
 * Detonates arrows of one kind that are stuck in enemy roles. canUse requires at least one
 * matching arrow in a rival's _arrowStack. coAction collects all such arrows and starts a separate
 * coBomb for each on Glb, each with its own random delay. Each bomb destroys its arrow, then runs
 * _bombNum area blasts around the arrow's position, 0.2 s apart. Because the coroutines run on
 * Glb, they keep going after coAction returns, and each one stops early if this skill is
 * destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkill_BombArrow : Game_RoleSkill {
		[SerializeField]
		private RefGameObject _targetArrow;
		[SerializeField]
		private ValMinMax _delayTime;
		[SerializeField]
		private RefGameObject _fxPfb;
		[SerializeField]
		private int _bombNum = 1;
		[SerializeField]
		private ValMinMax _xBombPosOffset;
		[SerializeField]
		private ValMinMax _yBombPosOffset;

		[Header("-audio-")]
		[SerializeField]
		private Game_RoleAudio _sndBomb;
		[SerializeField]
		private Game_RoleAudio _sndShout;
		private List<Transform> _arrowList = new List<Transform>(10);
		private float _radius;

		public override bool isActionSkill() { return true; }
		protected void Update() {
			updateCd();
		}
		public override bool canUse() {
			if (getFormType() != eRoleSkill_FormType.none) return true;
			if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f) return false;
			if (!isCdOK()) return false;
			if (!isManaOk()) return false;
			if (!checkHasArrow()) return false;
			return true;
		}
		public override bool use(bool isKeyDown = true, params object[] msgData) {
			if (isKeyDown) {
				var activeRival = _role.rAi != null ? _role.rAi.rwTarget : null;
				return _role.action(this, activeRival);
			}
			return false;
		}

		private bool checkHasArrow() {
			// Team 0 roles look at the team 1 list. Roles on any other layer look at the team 0
			// list.
			var rivalList = _role.gameObject.layer == Ex.toInt(eLayer.team_0) ? GameRolesManager.rTeam_1_temp : GameRolesManager.rTeam_0_temp;
			foreach (var role in rivalList) {
				if (role.rMisc._arrowStack == null) continue;
				foreach (Transform trans in role.rMisc._arrowStack) {
					// An arrow matches when its object name contains the target arrow's resource
					// name.
					if (trans.name.Contains(_targetArrow.rResName)) {
						return true;
					}
				}
			}
			return false;
		}

		public override IEnumerator coAction(Game_Role target) {
			costMana(-1);
			// The cooldown starts at cast time, not when the bombs go off.
			cdReset(true);
			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");
			Ex.fmod_play(_sndShout, _role);
			//---
			_radius = rRunData.getProp(eRoleSkillPropType.radius);
			_arrowList.Clear();
			getAllArrow();
			foreach (var arrow in _arrowList) {
				// Each arrow gets its own random delay from _delayTime.
				Glb.startCo(coBomb(_delayTime.RandVal, arrow));
			}
			// coAction ends at once; the coBomb coroutines continue on their own.
			yield break;
		}
		private void getAllArrow() {
			_arrowList.Clear();
			var rivalList = _role.gameObject.layer == Ex.toInt(eLayer.team_0) ? GameRolesManager.rTeam_1_temp : GameRolesManager.rTeam_0_temp;
			foreach (var role in rivalList) {
				if (role == null || role.rMisc._arrowStack == null) continue;
				//---
				foreach (Transform trans in role.rMisc._arrowStack) {
					if (trans == null) continue;
					if (trans.name.Contains(_targetArrow.rResName)) {
						_arrowList.Add(trans);
					}
				}
			}
		}
		private IEnumerator coBomb(float waitTime, Transform arrow) {
			yield return new WaitForSeconds(waitTime);
			// An arrow destroyed during the wait produces no blasts.
			if (arrow == null) yield break;
			// The position is captured before the arrow is destroyed.
			var postion = arrow.position;
			arrow.gameObject.safeDestory();
			//------
			System.Action<Game_Role, Game_Role[]> onHit = (hitOne, hitList) => {
				var defaultDamage = getOverlapDamage(hitList.Length);
				// Every bomb hit pushes straight up.
				Game_RoleSkill.onHit(_role, hitOne, this, defaultDamage, Vector3.up);
			};
			//----
			for (int ii = 0; ii < _bombNum; ii++) {
				fireEvts("bomb", _role, null, this, this);
				//---
				var xOff = _xBombPosOffset.RandVal;
				var yOff = _yBombPosOffset.RandVal;
				var bombPos = postion;
				bombPos.x += xOff;
				bombPos.y += yOff;
				if (_fxPfb.loaded != null) {
					var fxInfo = getRepFx(_fxPfb);
					var fxInst = Game_ExFunc.instFxAOE(fxInfo.loaded, _radius, bombPos);
				}
				Ex.fmod_play(_sndBomb, _role);
				//---
				bombPos.y = _radius * 4;
				checkArea(_role, _radius, bombPos, null, onHit);
				//---
				if (ii != _bombNum - 1) yield return new WaitForSeconds(0.2f);
				// Stops the remaining blasts if the skill object was destroyed during the wait.
				if (this == null) break;
			}
		}

		/// <summary>
		/// Only fires the end events. Bombs already scheduled on Glb still go off.
		/// </summary>
		public override void stopAction(bool isCancel) {
			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}
	}
}
