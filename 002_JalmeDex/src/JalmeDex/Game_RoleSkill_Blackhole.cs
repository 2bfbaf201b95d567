/*
 * Pulls nearby roles toward a point on the caster with DOTween, kills and removes each one when
 * its pull finishes, and then heals the caster by the HP those roles still had. use() only asks
 * _role.action to run the skill, and coAction is the coroutine that does the work. coAction fills
 * _tweenList and _catchList. If the skill is interrupted, stopAction uses those lists to kill the
 * tweens and unfreeze the roles that were caught. Update ticks the cooldown.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace JalmeDex {
	public class Game_RoleSkill_Blackhole : Game_RoleSkill {
		[SerializeField]
		private string[] _castBone;
		[SerializeField]
		private string _clipName;
		[SerializeField]
		private float _aniTime = 1;
		[SerializeField]
		private bool _affectEnemy = true;
		[SerializeField]
		private bool _affectAlly;

		[Header("------")]
		private static IEnumerable _boneList = Const._boneList;

		private List<Tweener> _tweenList;
		private List<Game_Role> _catchList = new List<Game_Role>(16);

		public override bool isActionSkill() { return true; }
		protected void Update() {
			updateCd();
		}
		public override bool canUse() {
			if (getFormType() != eRoleSkill_FormType.none) return true;
			if (_role.getFData().getProp(eRolePropType.disableActionSkill, _role) > 0.5f) return false;
			if (!isCdOK()) return false;
			if (!isManaOk()) return false;
			return true;
		}
		public override bool use(bool isKeyDown = true, params object[] msgData) {
			if (!isKeyDown) return false;
			if (!_role.action(this)) return false;
			return true;
		}
		public override IEnumerator coAction(Game_Role target) {
			yield return null;
			_role.changeAni(_clipName);
			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");
			yield return null;
			//---
			var casterPos = _role.rTrans.position;
			var casterPosEx = casterPos;
			// The first listed bone that the role actually has becomes the pull target. If the
			// role has none of them, roles are pulled to the caster's transform position.
			for (int ii = 0; ii < _castBone.Length; ii++) {
				if (_role.hasBone(_castBone[ii])) {
					casterPosEx = _role.getBonePos(_castBone[ii]);
					break;
				}
			}
			//---
			var layer = eLayer.scene;
			// _affectAlly is checked after _affectEnemy, so allies win when both flags are set.
			// With neither flag set, the layer stays eLayer.scene.
			if (_affectEnemy) layer = _role.getOppositeLayerE();
			if (_affectAlly) layer = _role.getSelfLayerE();
			//---
			var skillRadius = rRunData.getProp(eRoleSkillPropType.radius);
			var skillPos = casterPos;
			skillPos.y += skillRadius * 4;
			var roleList = getTargetListByArea(layer, skillRadius, casterPos);
			//---
			_tweenList = new List<Tweener>(roleList.Length);
			var totalHpAdd = 0.0f;
			var msgData = Vals.Inst;
			if (roleList.Length > 0) {
				var minTime = _aniTime * 0.5f;
				foreach (var hitOne in roleList) {
					// Skips dead roles, the caster itself, roles already held by another force
					// affector, and roles flagged to resist black holes.
					if (hitOne == null || !hitOne.rIsAlive || hitOne == _role || hitOne.rForceAffector != null || hitOne.rMisc._resistBlackhole) continue;
					hitOne.freeze(this, eRoleFreezeType.forceEx, true, this);
					hitOne.changeAni(hitOne.getBaseAni(eAniTypeBase.hitFly), true, true);
					//---
					var startPos = hitOne.rTrans.position;
					var dirVec = casterPosEx - startPos;
					Tweener tween = null;
					// val runs from 0 to 1, so the role moves from startPos to casterPosEx. The
					// duration is random between half of _aniTime and all of it: with _aniTime 1
					// it is 0.5 to 1 s. InCirc easing starts slowly and speeds up near the end.
					tween = DOTween.To(() => 0f, (val) => {
						// A role that dies mid-pull is dropped from both lists, and its tween is
						// killed without completing, so it adds nothing to the heal.
						if (hitOne == null || !hitOne.rIsAlive) {
							_catchList.Remove(hitOne);
							_tweenList.Remove(tween);
							tween.Kill(false);
							return;
						}

						var toPos = startPos + dirVec * val;
						hitOne.rTrans.position = toPos;
					}, 1, Random.Range(minTime, _aniTime)).SetEase(Ease.InCirc).OnComplete(() => {
						if (hitOne != null) {
							// rtHp is read at the moment the pull completes, so any damage taken
							// during the pull lowers the heal.
							totalHpAdd += hitOne.getFData().getProp(eRolePropType.rtHp, hitOne);
							Game_Event.onRoleKilled(_role, hitOne, 0, eDamageType.anyType, null);
							hitOne.del();
						}
					});
					//---
					_tweenList.Add(tween);
					_catchList.Add(hitOne);
				}
			}
			//---
			yield return new WaitForSeconds(_aniTime + 0.1f);
			_role.addRtHP(totalHpAdd, false);
			// Rounds the heal to a whole number with an explicit sign: 12.6 shows as "+13" and 0
			// shows as "+0".
			var popMsg = totalHpAdd.ToString("+#0;-#0");
			Game_ExFunc.popRiseMsgHitHpRestore(popMsg, _role.rHitPos, msgData._colorAddHp, default, _role);
			//---
			_tweenList = null;
			_catchList.Clear();
			cdReset(true);
			fireEvts("end", _role, null, this);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
			_role.changeAni("");
		}

		/// <summary>
		/// Tweens are killed with complete set to false, so their OnComplete callbacks never fire
		/// and interrupted roles are not deleted. Roles still alive are then unfrozen.
		/// </summary>
		public override void stopAction(bool isCancel) {
			cdReset(true);
			if (_tweenList != null) {
				foreach (var tween in _tweenList) {
					tween.Kill(false);
				}

				foreach (var hitOne in _catchList) {
					if (hitOne != null && hitOne.rIsAlive) hitOne.freeze(this, eRoleFreezeType.forceEx, false, this);
				}
				_catchList.Clear();
			}
			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}
	}
}
