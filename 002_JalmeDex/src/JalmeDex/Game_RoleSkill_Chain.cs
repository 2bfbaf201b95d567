using CodeStage.AntiCheat.ObscuredTypes;
using UnityEngine;

namespace JalmeDex
{
	// 链式技能（对应TagBuffChain）
	public abstract class Game_RoleSkill_Chain : Game_RoleSkill
	{
		// 技能CD计时
		protected void Update()
		{
			this.updateCd();
		}

		// 使用判断
		public override bool canUse()
		{
			if (!this.isCdOK()) return false;
			if (!this.isManaOk()) return false;
			return true;
		}

		public override bool isActionSkill()
		{
			return false;
		}

		// 链式释放的运行时数据：上一次释放的位置
		public class SkillMisc
		{
			public Vector3 _activePos;
		}
		SkillMisc _skillMisc = new SkillMisc();
		protected SkillMisc rSkillMisc { get { return _skillMisc; } }

		/// <summary>
		/// Triggered by the role's messages (msgData[0] is the message name): only accepted message
		/// types fire; mana and cooldown are spent and the "run" events get the message's target.
		/// </summary>
		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			if (!isMsgTypeAccept(CommonCode.Ex.getVal<string>(msgData, 0, "")))
				return false;
			costMana();
			cdReset();
			fireEvts("run", _role, CommonCode.Ex.getVal<Game_Role>(msgData, 2, null), this, msgData);
			return true;
		}

		/// <summary>
		/// Returns true only for the listed message types; every other message type is rejected.
		/// </summary>
		protected bool isMsgTypeAccept(string msgType)
		{
			switch (msgType)
			{
				case "msg_on_atk":
				case "msg_on_hit":
				case "msg_on_miss":
				case "msg_on_fatal":
				case "msg_on_kill":
				case "msg_enchant_cast":
				case "msg_on_flyEnd":
				case "msg_on_castSkill":
				case "msg_on_skillEvt":
				case "msg_on_castObj":		// 念动BOSS发射暗影爆弹
				case "msg_on_beamDivision":
					return true;
				default:
					return false;
			}
		}
	}
}
