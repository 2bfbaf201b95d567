/*
 * Runs an action skill that fires a set number of shots and then reloads. Each coAction run does
 * one of two things. While shots remain, it plays the shoot clip and spends one shot. When none
 * remain, it plays the ready clip with a reload sound, counts down the ready timer and then
 * refills the shots. Animation events from either clip are split on '#' and passed on as skill
 * events and notifications. The shot count and reload timer stay on the component between runs, so
 * a cancelled reload can resume on the next run.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_Rifle : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField]
		private string _clipShoot;
		[SerializeField]
		private string _clipReady;
		[SerializeField]
		private float _readyTime;
		[SerializeField]
		private int _shootNum;

		[Header("-audio-")]
		[SerializeField]
		private Game_RoleAudio _sndChangeBullet;

		/// <summary>
		/// A value of -1 means no reload is in progress, and a positive value is the reload time
		/// still left in seconds.
		/// </summary>
		private float _readyTimeStamp = -1;
		private int _shootNumStamp;

		protected void Update()
		{
			updateCd();
		}

		public override bool isActionSkill()
		{
			return true;
		}

		public override bool canUse()
		{
			// While the skill is in a form other than none, the disable prop, cooldown and mana
			// are not checked.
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
				// The target is the AI's rwTarget, or null when the role has no AI.
				Game_Role target = _role.rAi != null ? _role.rAi.rwTarget : null;
				if(!checkUseCondition(target, false, true, true))
					return false;
				return _role.action(this, target);
			}

			return false;
		}

		private void Start()
		{
			_shootNumStamp = _shootNum;
		}

		public override IEnumerator coAction(Game_Role target)
		{
			costMana();
			cdReset();
			fireEvts("run", _role, target, this);
			_role.notify(new object[]{"msg_on_skillEvt", _role, target, this, "run"});
			_role.faceTo(target);
			if(_shootNumStamp > 0)
			{
				if(_clipShoot.isNotNull())
				{
					var evt = _role.changeAni(_clipShoot, false, false);
					evt.Event += (trackEntry, e) => {
						var evts = e.Data.Name.Split('#');
						fireEvts(evts[0], _role, target, this, evts);
						_role.notify(new object[]{"msg_on_skillEvt", _role, target, this, e.Data.Name});
					};
					yield return new WaitForSeconds(evt.Animation.Duration);
				}
				_shootNumStamp--;
			}
			else
			{
				// A negative stamp starts a fresh reload at _readyTime. A positive stamp left by a
				// cancelled reload resumes with the time it still had.
				if(_readyTimeStamp < 0f)
				{
					_readyTimeStamp = _readyTime;
				}

				if(_clipReady.isNotNull())
				{
					Ex.fmod_play(_sndChangeBullet, _role, Vector3.zero);
					var evt = _role.changeAni(_clipReady, true, true);
					evt.Event += (trackEntry, e) => {
						var evts = e.Data.Name.Split('#');
						fireEvts(evts[0], _role, target, this, evts);
						_role.notify(new object[]{"msg_on_skillEvt", _role, target, this, e.Data.Name});
					};
				}

				// Counts down by game delta time, one frame per step, until the timer reaches zero
				// or below.
				while(_readyTimeStamp > 0)
				{
					_readyTimeStamp -= Glb.rGameDTime;
					yield return null;
				}

				// The magazine refills only after the countdown completes, and the empty clip name
				// clears the reload animation.
				_shootNumStamp = _shootNum;
				_role.changeAni("", true, true);
			}

			yield return null;
			stopAction();
		}

		public override void stopAction(bool isCancel = false)
		{
			// Only a cancel during a reload adjusts the timer. The remaining time is rounded to
			// whole seconds and limited to _readyTime through min. For example, 1.4 seconds
			// becomes 1 and the reload resumes with 1 second left later. A value of 0.4 rounds to
			// 0, which is below 0.5, so the reload counts as finished: shots refill and the stamp
			// goes back to -1.
			if(isCancel && _readyTimeStamp > 0f)
			{
				_role.changeAni("", true, true);

				_readyTimeStamp = Mathf.Round(_readyTimeStamp).min(_readyTime);

				if(_readyTimeStamp < 0.5f)
				{
					_shootNumStamp = _shootNum;
					_readyTimeStamp = -1f;
				}
			}

			fireEvts("end", _role, null, this, isCancel);
			_role.notify(new object[]{"msg_on_skillEvt", _role, null, this, "end"});
		}
	}
}
