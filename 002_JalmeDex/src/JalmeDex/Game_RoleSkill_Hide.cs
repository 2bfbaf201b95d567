/*
 * Hides the role behind a countdown gate. Start begins a countdown from _hideInv, and canUse
 * refuses while it runs, so even the first use must wait. coAction resets the cooldown, pays mana,
 * and plays an optional start clip with fx. It then makes the role disappear for a duration from
 * _hideInv, brings it back, and plays an optional end clip. stopAction restarts the countdown if
 * the role is alive. A key-down use needs an AI target.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_Hide : Game_RoleSkill
	{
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
			if (getFormType() != eRoleSkill_FormType.none)
			{
				return true;
			}

			if (Ex.getProp(_role.getFData(false), eRolePropType.disableActionSkill, _role) > 0.5f)
			{
				return false;
			}

			if (!isCdOK())
			{
				return false;
			}

			if (!isManaOk(-1f))
			{
				return false;
			}

			// A running countdown blocks use even when cooldown and mana allow it.
			if (_coCountDown != null)
			{
				return false;
			}

			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (getFormType() != eRoleSkill_FormType.none)
			{
				if (!_role.action(this, null))
				{
					return false;
				}

				return true;
			}

			if (isKeyDown)
			{
				var target = (_role.rAi != null) ? _role.rAi.rwTarget : null;
				// Without an AI target a key-down use does nothing.
				if (target == null)
				{
					return false;
				}

				return _role.action(this, target);
			}

			return false;
		}

		private void Start()
		{
			// Keeps a reference so canUse can see the countdown is still running.
			StartCoroutine(_coCountDown = coCountDown(_hideInv.RandVal));
		}

		public override IEnumerator coAction(Game_Role target)
		{
			cdReset(true);
			costMana(-1f);
			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, null, this, "run");

			if (_clipStart.isNotNull())
			{
				if (_startPfb.loaded != null)
				{
					Object.Instantiate(getRepFx(_startPfb).loaded, _role.transform.position, Quaternion.identity);
				}

				var trackEntry = _role.changeAni(_clipStart, false, true);
				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}

			_role.disappear(true);
			_isHidden = true;
			// The hidden duration is read separately from the countdown's duration.
			yield return new WaitForSeconds(_hideInv.RandVal);
			_role.disappear(false);
			_isHidden = false;

			if (_clipEnd.isNotNull())
			{
				if (_endPfb.loaded != null)
				{
					Object.Instantiate(getRepFx(_endPfb).loaded, _role.transform.position, Quaternion.identity);
				}

				var trackEntry = _role.changeAni(_clipEnd, false, true);
				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}

			stopAction(false);
		}

		public override void stopAction(bool isCancel)
		{
			// A stop while hidden makes the role visible again; otherwise it would stay hidden.
			if (_isHidden && _role)
			{
				_role.disappear(false);
			}

			_isHidden = false;

			if (_role && _role.rIsAlive)
			{
				// The countdown only restarts for a living role, so a dead role never starts a new
				// one.
				StartCoroutine(_coCountDown = coCountDown(_hideInv.RandVal));
			}

			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}

		/// <summary>
		/// Counts game delta each frame, so it follows the game's time step rather than Unity's
		/// timed waits.
		/// </summary>
		private System.Collections.IEnumerator coCountDown(float time)
		{
			var timeStamp = 0f;
			while (timeStamp < time)
			{
				timeStamp += Glb.rGameDTime;
				yield return null;
			}

			// Clearing the reference is what lets canUse return true again.
			_coCountDown = null;
		}

		[field: Header("------")]
		[field: SerializeField]
		private string _clipStart;

		[field: SerializeField]
		private RefGameObject _startPfb;

		[field: SerializeField]
		private string _clipEnd;

		[field: SerializeField]
		private RefGameObject _endPfb;

		[field: SerializeField]
		private ValMinMax _hideInv;

		[field: Header("-audio-")]
		[field: SerializeField]
		private Game_RoleAudio _sndHit;

		[field: SerializeField]
		private Game_RoleAudio _sndShout;

		//runtime
		private System.Collections.IEnumerator _coCountDown;

		private bool _isHidden;
	}
}
