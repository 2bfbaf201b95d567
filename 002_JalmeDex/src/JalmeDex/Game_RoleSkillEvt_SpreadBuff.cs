/*
 * Pools the debuffs found on roles around the target and hands the pooled versions back to every
 * living role there. Each pass clears the shared state and scans the radius. For each buff key it
 * builds one ShareBuff that keeps the highest overlap level and the longest poison list. If at
 * least two living roles and one debuff were found, each of those roles has every pooled debuff
 * removed and added again, with its poison ticks replayed.
 */
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_SpreadBuff : Game_RoleSkillEvt
	{
		public class ShareBuff
		{
			public GameObject _buffGo;

			public int _buffOverLap;

			public List<float> _poisonList = new List<float>();

			/// <summary>
			/// Merges one buff instance into the pool. The overlap becomes the highest seen, and
			/// the poison list is replaced only by a longer one; for example, an entry with 3 ticks
			/// gives way to one with 5, but not the other way round.
			/// </summary>
			public void checkValue(Game_RoleBuff buff)
			{
				if (_buffOverLap < buff.rOverlapLv)
				{
					_buffOverLap = buff.rOverlapLv;
				}
				Game_RoleBuff_SpPoisonDamage component = buff.gameObject.GetComponent<Game_RoleBuff_SpPoisonDamage>();
				if ((bool)component)
				{
					LinkedList<float> rDamageList = component.rDamageList;
					if (_poisonList.Count < rDamageList.Count)
					{
						_poisonList.Clear();
						{
							foreach (float item in rDamageList)
							{
								_poisonList.Add(item);
							}
							return;
						}
					}
				}
			}
		}

		[SerializeField]
		private RefGameObject _fxAOEPfb;

		[SerializeField]
		private RefGameObject _fxHitPfb;

		private const string _buffPath = "pfb/buff/";

		private List<Game_Role> _hitList = new List<Game_Role>(10);

		private Dictionary<string, ShareBuff> _shareBuffs = new Dictionary<string, ShareBuff>(2);

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			_hitList.Clear();
			_shareBuffs.Clear();
			Vector3 position = target.rTrans.position;
			float prop = Ex.getProp(skill.rRunData, eRoleSkillPropType.radius);
			if (_fxAOEPfb.loaded != null)
			{
				Game_ExFunc.instFxAOE(_fxAOEPfb.loaded, prop, position);
			}
			// Only null roles are filtered out. Dead roles still add their debuffs to the pool,
			// but only living ones receive them.
			skill.checkArea(role, prop, position, (Game_Role hitOne) => (!(hitOne == null)) ? true : false, delegate(Game_Role hitOne, Game_Role[] hitList)
			{
				if (hitOne.rIsAlive)
				{
					_hitList.Add(hitOne);
				}
				foreach (DictionaryEntry buff in hitOne.getBuffs())
				{
					string text = buff.Key as string;
					Game_RoleBuff game_RoleBuff = buff.Value as Game_RoleBuff;
					if (game_RoleBuff.rBuffTag.hasMatchWords("debuff"))
					{
						if (_shareBuffs.ContainsKey(text))
						{
							_shareBuffs[text].checkValue(game_RoleBuff);
							continue;
						}
						// The first time a key is seen, its prefab is loaded from the buff path by
						// that key.
						ShareBuff shareBuff = new ShareBuff
						{
							_buffGo = ResLoader.Load<GameObject>(_buffPath + text)
						};
						shareBuff.checkValue(game_RoleBuff);
						_shareBuffs.Add(text, shareBuff);
					}
				}
			});
			// A single living role gets nothing, since there is no one to share with.
			if (_hitList.Count >= 2 && _shareBuffs.Count >= 1)
			{
				_hitList.ForEach(delegate(Game_Role hitOne)
				{
					foreach (KeyValuePair<string, ShareBuff> shareBuff in _shareBuffs)
					{
						hitOne.delBuff(shareBuff.Key);
						RefGameObject repFx = skill.getRepFx(_fxHitPfb);
						if (repFx.loaded != null)
						{
							UnityEngine.Object.Instantiate(repFx.loaded, hitOne.rHitPos, Quaternion.identity);
						}
						// The buff is added again with the pooled overlap level. If the add
						// returns null, no poison is replayed for it.
						Game_RoleBuff game_RoleBuff = hitOne.addBuff(shareBuff.Value._buffGo, role, skill, 0, 0f, canPassOn: true, ignoreImmortal: false, shareBuff.Value._buffOverLap);
						if (!(game_RoleBuff == null))
						{
							foreach (float poison in shareBuff.Value._poisonList)
							{
								// Each pooled tick is multiplied by the new buff's remaining time
								// before it is sent as a poison message.
								game_RoleBuff.onMsg("msg_spPoisonDamage", poison * game_RoleBuff.rTimeLeft, game_RoleBuff);
							}
						}
					}
				});
				_shareBuffs.Clear();
				_hitList.Clear();
			}
		}
	}
}
