/*
 * Runs a self-buff action. When used with an AI target it spends mana, registers itself as a cell
 * on the role, loops _clip and fires "run". It then adds every _addBuffs prefab with the skill's
 * power and buff_time each time the animation raises an event. stopAction undoes this: it allows
 * reuse, resets the cooldown, deletes those buffs by name, removes the cell and fires "end".
 */
using System.Collections;
using CommonCode;
using Spine;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_Petrifaction : Game_RoleSkill
	{
		[Header("-----")]
		[SerializeField]
		private string _clip;

		[SerializeField]
		private RefGameObject[] _addBuffs;

		[SerializeField]
		private RefGameObject _hitFxPfb;

		[Header("-audio-")]
		[SerializeField]
		private Game_RoleAudio _sndHit;

		/// <summary>
		/// Set false while the action runs and true again in stopAction. canUse refuses while it is
		/// false, so the skill cannot restart over itself.
		/// </summary>
		private bool _getHit = true;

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
			// disableActionSkill is treated as a flag; any value above 0.5 blocks the skill.
			if (Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
			{
				return false;
			}
			if (!_getHit)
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

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (getFormType() != eRoleSkill_FormType.none)
			{
				if (!_role.action(this))
				{
					return false;
				}
				return true;
			}
			if (isKeyDown)
			{
				// Outside a form, use only acts on key-down and only when the role's AI has a
				// current target. Without an AI or a target it returns false.
				Game_Role game_Role = ((_role.rAi != null) ? _role.rAi.rwTarget : null);
				if (game_Role == null)
				{
					return false;
				}
				return _role.action(this, game_Role);
			}
			return false;
		}

		public override IEnumerator coAction(Game_Role target)
		{
			costMana();
			_role.addCell(this);
			_getHit = false;
			if (CommonCode.Ex.isNotNull(_clip))
			{
				TrackEntry trackEntry = _role.changeAni(_clip, isLoop: true);
				fireEvts("run", _role, target, this);
				_role.notify("msg_on_skillEvt", _role, target, this, "run");
				// Attached to the looping entry, so every animation event the clip reaches, on
				// every loop, adds all the buffs again.
				trackEntry.Event += delegate
				{
					int propInt = Ex.getPropInt(rRunData, eRoleSkillPropType.power, true);
					float prop = Ex.getProp(rRunData, eRoleSkillPropType.buff_time, true);
					RefGameObject[] addBuffs = _addBuffs;
					foreach (RefGameObject refGameObject in addBuffs)
					{
						_role.addBuff(refGameObject.loaded, _role, this, propInt, prop);
					}
				};
				// The coroutine waits one clip length and ends, while the clip keeps looping until
				// the animation changes.
				yield return new WaitForSeconds(trackEntry.Animation.Duration);
			}
			yield return null;
		}

		public override void stopAction(bool isCancel)
		{
			_getHit = true;
			cdReset(false);
			RefGameObject[] addBuffs = _addBuffs;
			foreach (RefGameObject refGameObject in addBuffs)
			{
				// Buffs are removed by the loaded prefab's name, matching the prefabs that were
				// added.
				_role.delBuff(refGameObject.loaded.name);
			}
			_role.removeCell(this);
			fireEvts("end", _role, null, this);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}
	}
}
