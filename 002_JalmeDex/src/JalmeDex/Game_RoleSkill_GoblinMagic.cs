/*
 * Runs a held action skill: coAction plays an optional ready clip, then drains mana every frame
 * while _keepAction stays set, and finally plays an optional end clip before stopAction resets the
 * cooldown. Releasing the key clears _keepAction only when _aiTime is zero. With a positive
 * _aiTime, the loop instead ends on its own timer. Every _checkInv seconds the loop scans the
 * opposing team: a monster, summon or boss there extends that timer by _addTime, and finding no
 * opposing role ends the skill at once.
 */
using System.Collections;
using System.Linq;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_GoblinMagic : Game_RoleSkill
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
				// Only AI-driven roles get a target here; otherwise null goes to
				// checkUseCondition.
				var target = (_role.rAi != null) ? _role.rAi.rwTarget : null;
				if (!checkUseCondition(target, false, true))
				{
					return false;
				}

				return _role.action(this, target);
			}
			else
			{
				// A timed skill ignores key release and runs until its timer or mana runs out.
				if (_aiTime < 0.001f)
				{
					_keepAction = false;
				}
			}

			return false;
		}

		public override IEnumerator coAction(Game_Role target)
		{
			_keepAction = true;

			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			if (_clipReady.isNotNull())
			{
				var trackEntry = _role.changeAni(_clipReady, false);
				// Animation event names are split on '#': the first part picks the event and the
				// full list is passed along.
				trackEntry.Event += (trackEntry2, e) =>
				{
					var eList = e.Data.Name.Split('#');
					fireEvts(eList[0], _role, target, this, eList);
					_role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
				};

				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}

			fireEvts("ready", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "ready");

			if (_clipName.isNotNull())
			{
				_role.changeAni(_clipName, true);
			}

			// Starting below zero makes the first loop frame run the scan immediately.
			var checkTimeStamp = -1f;
			var aiTimeStamp = 0f;
			var addAiTime = 0f;
			while (_keepAction)
			{
				if (!isManaOk(Glb.rGameDTime))
				{
					break;
				}

				costMana(Glb.rGameDTime);

				if (checkTimeStamp > 0f)
				{
					checkTimeStamp -= Glb.rGameDTime;
				}
				else
				{
					// Example: _checkInv 0.5 with an animation scale of 2 gives a scan every 0.25
					// s.
					checkTimeStamp = _checkInv / getAniScale();
					// The extension is recomputed on every scan, so it disappears once no monster,
					// summon or boss remains.
					addAiTime = 0f;

					var targetList = Game_ExFunc.getOppositeTeam(_role).ToList();
					for (var i = 0; i < targetList.Count; ++i)
					{
						var checkOne = targetList[i];
						if (checkOne == null)
						{
							continue;
						}

						if (checkOne.rMisc._roleType == eRoleType.mon ||
						    checkOne.rMisc._roleType == eRoleType.summon ||
						    checkOne.rMisc._roleType == eRoleType.boss)
						{
							addAiTime = _addTime;
							break;
						}
					}

					var findTarget = getRole_closest(_role.rTrans.position, Game_ExFunc.getOppositeLayerE(_role), 10000f);
					if (findTarget == null)
					{
						// Leaving here skips the "done" event and the end clip.
						stopAction(false);
						yield break;
					}
				}

				// Example: _aiTime 2 and _addTime 1 with a monster present ends the loop once over
				// 3 s have passed. With both at zero the stamp never grows, so only key release or
				// mana ends the loop.
				if (aiTimeStamp > (_aiTime + addAiTime))
				{
					break;
				}

				if (aiTimeStamp < (_aiTime + addAiTime))
				{
					aiTimeStamp += Glb.rGameDTime;
				}

				yield return null;
			}


			fireEvts("done", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "done");

			if (_clipEnd.isNotNull())
			{
				var trackEntry = _role.changeAni(_clipEnd, false);
				trackEntry.Event += (trackEntry2, e) =>
				{
					var eList = e.Data.Name.Split('#');
					fireEvts(eList[0], _role, target, this, eList);
					_role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
				};

				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}

			stopAction(false);
		}

		/// <summary>
		/// Shared exit for normal completion and early stops: it restarts the cooldown and fires
		/// "end" with the cancel flag.
		/// </summary>
		public override void stopAction(bool isCancel)
		{
			cdReset(true);
			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}

		[SerializeField]
		private string _clipReady;

		[SerializeField]
		private string _clipName;

		[SerializeField]
		private string _clipEnd;

		[SerializeField]
		private float _checkInv = 0.5f;

		/// <summary>
		/// Zero means no time limit; see use(false).
		/// </summary>
		[SerializeField]
		private float _aiTime = 0.0f;

		[SerializeField]
		private float _addTime = 0.0f;

		private bool _keepAction;
	}
}
