/*
 * Holds perk event components: on init every IPerkEvt on the same GameObject attaches itself to
 * the role with this skill as owner, and on unInit each is asked to detach. The skill itself can
 * never be used (canUse returns false).
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_Perk : Game_RoleSkill
	{
		private IPerkEvt[] _perkEvtList;

		public override bool canUse()
		{
			return false;
		}

		public override bool isActionSkill()
		{
			return false;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			return true;
		}

		public override void init(Game_Role role)
		{
			_role = role;
			_conList = GetComponents<IGame_Condition>();
			_perkEvtList = GetComponents<IPerkEvt>();
			// With no perk components there is nothing to attach, and unInit makes the same check
			// before detaching.
			if (_perkEvtList == null)
			{
				return;
			}
			IPerkEvt[] perkEvtList = _perkEvtList;
			foreach (IPerkEvt iPerkEvt in perkEvtList)
			{
				iPerkEvt.IaddEvt(role, this);
			}
		}

		public override void unInit()
		{
			if (_perkEvtList == null)
			{
				return;
			}
			IPerkEvt[] perkEvtList = _perkEvtList;
			foreach (IPerkEvt iPerkEvt in perkEvtList)
			{
				iPerkEvt.IremoveEvt();
			}
		}
	}
}
