/*
 * When a message arrives whose first element equals _onMsgKey, use reads power and buff time from
 * the skill's run data. It applies every loaded buff in _buffs either to each summon on the role's
 * team or to the role itself, depending on _forSummonAddBuff.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_S11_devilSummoner_infuriate : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField]
		protected string _onMsgKey;
		[SerializeField]
		protected RefGameObject[] _buffs;
		[SerializeField]
		protected bool _forSummonAddBuff = true;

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
			var power = Ex.getPropInt(rRunData, eRoleSkillPropType.power);
			var buffTime =  Ex.getProp(rRunData, eRoleSkillPropType.buff_time, true);
			if(_forSummonAddBuff)
			{
				foreach(Game_Role sTarget in Game_ExFunc.getRoleTeam(_role, eRoleType.summon)) AddBuff(sTarget, power, buffTime);
			}
			else
			{
				AddBuff(_role, power, buffTime);
			}
			return true;
		}

		protected void AddBuff(Game_Role role, int power, float exBuffTime)
		{
			// Null, fake-killed and dead roles receive no buffs.
			if(role == null || role.rwFakeKill || !role.rIsAlive) return;
			foreach (var buff in _buffs)
			{
				// Entries whose resource is not loaded are skipped.
				if (buff.loaded)
				{
					role.addBuff(buff.loaded, _role, this, power, exBuffTime);
				}
			}
		}

		public override object onMsg(params object[] rawData)
		{
			// A missing first element defaults to "msg_generic", so a key of msg_generic also
			// fires on empty messages.
			if(!rawData.getVal<string>(0, "msg_generic").Equals(_onMsgKey)) return null;
			use();
			return null;
		}
	}
}
