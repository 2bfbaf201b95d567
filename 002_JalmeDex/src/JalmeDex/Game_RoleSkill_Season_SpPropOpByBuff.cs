/*
 * sp_affect counts the role's buffs whose tag matches _allowedBuffTag. It then applies each
 * configured property modifier to the role's data, scaled by that count, at most once per frame.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 通过指定标签buff的数量进行角色属性加成
	/// </summary>
	public class Game_RoleSkill_Season_SpPropOpByBuff : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField]
		private Game_Role_PropMod[] _spDataMod;//sp_affect后加上去的属性
		[SerializeField]
		private string _allowedBuffTag;//允许通过的buff类型

		private int _lastUpdateFrame = -1;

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
			return false;
		}

		public override void sp_affect(params object[] msgData)
		{
			// The frame guard makes repeated calls in the same frame do nothing, so modifiers are
			// not applied twice in one frame.
			if(_lastUpdateFrame == Time.frameCount)
				return;
			_lastUpdateFrame = Time.frameCount;

			//统计当前符合标签的buff数量
			float rBuffNum = 0;
			foreach (System.Collections.DictionaryEntry i in _role.getBuffs())
			{
				Game_RoleBuff buffR = i.Value as Game_RoleBuff;
				if (buffR != null && buffR.rBuffTag.hasMatchWords(_allowedBuffTag))
				{
					rBuffNum++;
				}
			}

			var spData = _role.getFData(false);
			for (int i = 0; i < _spDataMod.Length; ++i)
			{
				Game_Role_PropMod mod = _spDataMod[i];
				// For example, a modifier value of 5 with 3 matching buffs applies 15 using the
				// modifier's op. With no matching buffs, a value of 0 is still applied.
				float modValue = mod._prop._val * rBuffNum;
				Ex.mod(spData, spData, mod._op, mod._prop._type, modValue, true, _role);
			}
		}
	}
}
