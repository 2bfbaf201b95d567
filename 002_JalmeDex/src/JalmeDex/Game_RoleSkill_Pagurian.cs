/*
 * Turns the role's shield on and off as an action skill. coAction sets _inShield and loops the
 * shield clip. Each Spine event on that track adds the configured buffs, a cell and the shield
 * skin. stopAction undoes these steps and only then starts the cooldown, so the cooldown runs from
 * the shield's end. canUse refuses while _inShield is set, so the shield cannot be stacked.
 */
using System.Collections;
using CommonCode;
using Spine.Unity;
using UnityEngine;
using Spine;

namespace JalmeDex
{
	public class Game_RoleSkill_Pagurian : Game_RoleSkill
	{
		[SerializeField]
		private string _clipShield;
		[SerializeField]
		private string _clipBreak;
		[SerializeField]
		private string _skinShield;
		[SerializeField]
		private string _skinBreak;
		[SerializeField]
		private RefGameObject[] _addBuffs;
		[SerializeField]
		private RefGameObject _pagurianFxPfb;

		private bool _inShield;

		private void Update()
        {
			updateCd();
		}

        public override bool canUse()
        {
            //非基础攻击时， 不受下面检查的影响
            if (getFormType() != eRoleSkill_FormType.none)
            {
                //一些特定技能无视这里的条件
                return true;
            }

            //冷却， 沉默检查
            if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
			{
				return false;
			}

			// Blocks a second cast while the shield from the first is still up.
			if (_inShield)
			{
				return false;
			}

			if (!isCdOK())
			{
				return false;
			}

			if (!isManaOk())
			{
				return false;
			}

			return true;
        }

        public override bool isActionSkill()
        {
            return true;
        }

        public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			//非基础攻击时
			if(getFormType() != eRoleSkill_FormType.none)
			{
				//发到技能里去
				if(!_role.action(this, null))
                {
					return false;
                }
				return true;
			}

			//松按键时
			if (isKeyDown)
			{
				//AI要即时计算目标
				if (_role == null || _role.rAi == null)
				{
					return false;
				}
				
				//计算目标
				Game_Role target = (_role.rAi != null ? _role.rAi.rwTarget : null);
				if (target == null)
				{
					return false;
				}
				return _role.action(this, target);
			}
			
			return false;
		}

        public override IEnumerator coAction(Game_Role target)
        { 
            _inShield = true;

            // With no shield clip, the skill only sets _inShield: no buffs, cell or skin are
            // applied.
            if (CommonCode.Ex.isNotNull(_clipShield))
            {
                TrackEntry trackEntry = _role.changeAni(_clipShield, true);
                fireEvts("run", _role, target, this);
                _role.notify("msg_on_skillEvt", _role, target, this, "run");
                // This handler runs for every event the looping track fires, applying the buffs
                // with the skill's power and buff_time each time.
                trackEntry.Event += (TrackEntry entry, Spine.Event e) =>
                {
                    //增加技能能力
					int skillPower = Ex.getPropInt(rRunData, eRoleSkillPropType.power, true);
					float skillBuffTime = Ex.getProp(rRunData, eRoleSkillPropType.buff_time, true);
					foreach (var buff in _addBuffs)
					{
						_role.addBuff(buff.loaded, _role, this, skillPower, skillBuffTime);
					}
                    _role.addCell(this);

					//增加皮肤
					if (CommonCode.Ex.isNotNull(_skinShield))
					{
						_role.rAni.Skeleton.SetSkin(_skinShield);
					}
				};
                // Waits one pass of the clip; the track keeps looping after coAction ends.
                yield return new WaitForSeconds(trackEntry.Animation.Duration);
            }
            yield return null;
        }

		public override void stopAction(bool isCancel)
		{
			_inShield = false;
			_role.removeCell(this);
			// The cooldown is reset here, at shield end, not when the skill starts.
			cdReset(true);
			foreach (var buff in _addBuffs)
			{
				// Buffs are removed by prefab name, matching the names added in coAction.
				_role.delBuff(buff.loaded.name);
			}
            fireEvts("end", _role, null, this);
            _role.notify("msg_on_skillEvt", _role, null, this, "end");
        }

        /// <summary>
        /// Freezes the role with the selfFreeeze type and, if set, switches to the break skin.
        /// </summary>
        private void ffu(TrackEntry trackEntry)
        {
			//冻结
			_role.freeze(this, eRoleFreezeType.selfFreeeze, false);
			//换皮肤
			if (CommonCode.Ex.isNotNull(_skinBreak))
			{
				_role.rAni.Skeleton.SetSkin(_skinBreak);	
			}
		}
    }
}
