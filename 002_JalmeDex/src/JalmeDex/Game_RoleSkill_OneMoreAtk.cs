/*
 * Plays one attack animation whose pacing follows the role's attack speed, then may replay part of
 * it several times. coAction works out the base time as the inverse of the attack speed. With
 * probability _repeatProb it rewinds the clip to the _repeatFromTime fraction _repeatNum times,
 * forwarding Spine events as skill events. When _atkSpdAsCd is set, Update rewrites the cooldown
 * every frame from attack speed. Otherwise coAction adds a waiting pause with an empty animation.
 */
using System;
using System.Collections;
using DG.Tweening;
using Spine;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 技能： 额外攻击
	/// </summary>
	public class Game_RoleSkill_OneMoreAtk : Game_RoleSkill
	{
		[SerializeField]
		private string _clipName;

		[SerializeField]
		private int _repeatNum;
		[SerializeField]
		private float _repeatProb;
		[SerializeField]
		private float _repeatEndTime;
		[SerializeField]
		private float _repeatFromTime;
		[SerializeField]
		private bool _atkSpdAsCd;

		[Header("-audio-")]
		[SerializeField]
		private Game_RoleAudio _sndShout;

		private bool _aiMode;

		protected void Update()
		{
			if(_atkSpdAsCd && _role != null)
			{
				float atkSpd = Ex.getProp(_role.getFData(), eRolePropType.atkSpd, _role);
				float atkSpdMin = Ex.getProp(rRunData, eRoleSkillPropType.atkSpdMin, true);
				atkSpd = CommonCode.Ex.min(atkSpd, atkSpdMin);
				// Cooldown tracks attack speed every frame: a combined speed of 1.5 gives a cd of
				// about 0.667 seconds.
				Ex.setProp(rBaseData, eRoleSkillPropType.cd, 1 / atkSpd, false);
			}

			updateCd();
		}

		public override bool isActionSkill()
		{
			return true;
		}

		public override bool canUse()
		{
			//非基础攻击时， 不受下面检查的影响
			if(getFormType() != eRoleSkill_FormType.none)
			{
				//一些特定技能无视这里的条件
				return true;
			}

			// The silence check is skipped when this skill is the role's base skill.
			if(_role.rBaseSkill != this && Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
			{
				return false;
			}

			if(!isCdOK())
			{
				return false;
			}

			if (!isManaOk())
			{
				return false;
			}

			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			//非基础攻击时
			if(getFormType() != eRoleSkill_FormType.none)
			{
				//发到基础攻击里
				if (!_role.action(this, null))
				{
					return false;
				}
				return true;
			}

			//松按键时
			if(isKeyDown)
			{
				Game_Role target = (_role.rAi != null ? _role.rAi.rwTarget : null);

				if(!checkUseCondition(target))
                {
					return false;
                }

				return _role.action(this, target);
			}
			else
			{
				//暂定不处理
				return false;
			}
		}

		private void setSkillSpd(string baseAin)
        {
			// Recomputes skill speed from this clip's duration before it plays, so getAniScale
			// below reflects this clip.
			resetSkillDuration();
			addAniDurInSkillDur(_role, baseAin);
			calculateSkillSpd();
		}

		public override IEnumerator coAction(Game_Role target)
		{
			cdReset(true);
			costMana();
			float atkSpd = Ex.getProp(_role.getFData(), eRolePropType.atkSpd, _role);
			float atkSpdMin = Ex.getProp(rRunData, eRoleSkillPropType.atkSpdMin, true);
			atkSpd = CommonCode.Ex.min(atkSpd, atkSpdMin);
			// A non-positive attack speed falls back to a 10-second attack instead of dividing by
			// zero.
			float time = (atkSpd > 0 ? 1 / atkSpd : 10);

			//有目标时，朝向目标 ， 玩家写，不走代码
			if (target != null)
			{
				_role.faceTo(target);
			}
			// An empty _clipName uses the role's base attack animation.
			string aniName = (_clipName.Length > 0 ? _clipName : _role.getBaseAni(eAniTypeBase.attack));
			setSkillSpd(aniName);
			Ex.fmod_play(_sndShout, _role);

			playAniWithEvts(_role, aniName, target);
			
			//是否Repeat
			int repeatTimes = (_repeatProb > UnityEngine.Random.Range(0, 1.0f) ? _repeatNum : 0);

			if (repeatTimes > 0)
			{
				yield return new WaitForSeconds(time * _repeatEndTime);
				
				// With time 0.5, _repeatEndTime 0.8 and _repeatFromTime 0.3, the first wait is
				// 0.4, middle replays wait 0.25, and the last waits 0.35 to finish the clip.
				float replayMidTime = (_repeatEndTime - _repeatFromTime) * time;
				float replayTime = (1 - _repeatFromTime) * time;

				for (int i = 0; i < repeatTimes; ++i)
				{
					TrackEntry trackEntry = _role.changeAni(aniName, false);
					if(trackEntry == null)
                    {
						// If the animation cannot be set, the remaining replays are dropped.
						break;
                    }
					//时间
					trackEntry.TrackTime = trackEntry.Animation.Duration * _repeatFromTime;
					// Each replayed track gets its own handler, so events fire as skill events
					// just like the first play.
					trackEntry.Event += delegate (TrackEntry entry, Spine.Event e)
					{
						fireEvts(e.Data.Name ,_role, target, this);
						_role.notify("msg_on_skillEvt", _role, target, this, e.Data.Name);
					};

					//加速了
					trackEntry.TimeScale = getAniScale();

                    if (i < repeatTimes - 1)
					{
						yield return new WaitForSeconds(replayMidTime);
					}
					else
					{
						yield return new WaitForSeconds(replayTime);
					}
				}
			}
			else
			{
				yield return new WaitForSeconds(time);
			}

			if(!_atkSpdAsCd)
			{
				float waitTime = getWaitTime();
				if (waitTime > 0)
				{
					// An empty animation name is passed during the extra wait.
					_role.changeAni("", true);
					yield return new WaitForSeconds(waitTime);
				}				
			}
		}

		public override void stopAction(bool isCancel)
		{
			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}
	}
}
