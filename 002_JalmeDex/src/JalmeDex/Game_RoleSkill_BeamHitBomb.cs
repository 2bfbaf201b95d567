/*
 * A toggled skill. A key press fires "ready" and starts a coroutine that fires "run", registers
 * the cell and drains mana by frame time until mana or the role's life runs out. The next press
 * stops it. isActived reports whether that coroutine is running.
 */
using System.Collections;
using UnityEngine;
using CommonCode;

namespace JalmeDex {
	public class Game_RoleSkill_BeamHitBomb : Game_RoleSkill {
		[Header("------")]
		[SerializeField] float _perAscendReduce;
		[SerializeField] string _fireKey;
		[SerializeField] float _timeInv = 1.0f;

		float _timeStamp = 0;
		IEnumerator _coProcess, _coFrameEnd;

		public override bool isActionSkill() { return false; }

		public override bool canUse() {
			if (getFormType() == eRoleSkill_FormType.none) {
				// Mana is checked only when the skill is not running, so the press that turns it
				// off is allowed.
				if (_coProcess == null)
					if (!isManaOk()) return false;

				if (!isCdOK()) return false;
			}
			return true;
		}

		public override bool isActived() {
			return _coProcess != null;
		}

		public override bool use(bool isKeyDown=true, params object[] msgData) {
			if (getFormType() != eRoleSkill_FormType.none) {
				if (!_role.action(this))
					return false;
				return true ;
			}

			if (!isKeyDown)
				return false;

			if (_coProcess != null) {
				stopAction(false);
			} else {
				fireEvts("ready", _role, null, this);
				StartCoroutine(_coProcess = coProcess());
			}

			return true ;
		}

		IEnumerator coProcess() {
			fireEvts("run", _role, null, this);

			_role.addCell(this);

			_timeStamp = -1;

			while (true) {
				yield return null;

				if (!_role.rIsAlive)
					break;

				// Mana is checked and spent in proportion to frame time.
				if (!isManaOk(Glb.rGameDTime)) break;
				costMana(Glb.rGameDTime);

				if (_timeStamp > 0) {
					_timeStamp -= Glb.rGameDTime;
					continue ;
				}
			}

			stopAction(false);
		}

		IEnumerator coFrameEnd() {
			yield return new WaitForEndOfFrame();

			_timeStamp = _timeInv * (1 - Ex.getProp(rRunData, eRoleSkillPropType.ascend, true) * _perAscendReduce);
			_coFrameEnd = null;
		}

		/// <summary>
		/// Clears both coroutine references so isActived turns false and the next press starts
		/// again.
		/// </summary>
		public override void stopAction(bool isCancel) {
			fireEvts("end", _role, null, this);

			if (_coProcess != null) {
				StopCoroutine(_coProcess);
			}
			if (_coFrameEnd != null) {
				StopCoroutine(_coFrameEnd);
			}
			_coProcess = null;
			_coFrameEnd = null;

			_role.removeCell(this);
		}

		void OnDestroy() { stopAction(true); }
	}
}
