/*
 * Attaches a cast-object effect to roles and routes its events into damage and a buff. On the
 * start key it finds every living summon the role owns in its team. For each one it instantiates
 * the skill's replacement of _pfb at the summon's ground point, parents it to the summon and
 * initialises its Game_CastObj with the summon as owner. The message key does the same for the
 * target alone. Every instance is kept in _fxList until the end key, _key_end or OnDestroy
 * destroys it.
 */
using System;
using System.Collections.Generic;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkillEvt_SummonAssist : Game_RoleSkillEvt
	{
		[SerializeField] private string _keyOnStart;
		[SerializeField] private string _keyOnEnd;
		[SerializeField] private string _keyOnMsg;
		[SerializeField] private RefGameObject _pfb;
		[SerializeField] private RefGameObject _pfbBuff;
		[SerializeField] private bool _noHit;

		private List<GameObject> _fxList = new List<GameObject>(3);
		private void Awake()
		{
			// Builds the space-separated key list this event answers to.
			this._onKey = string.Format("{0} {1} {2} {3} {4}",
				this._keyOnStart,
				this._keyOnEnd,
				this._keyOnMsg,
				_key_end,
				"msg_setSkillData");
		}
		
		private void OnDestroy()
		{
			if (this._fxList.Count > 0)
			{
				// Walks backwards and clears the list afterwards, so each tracked instance is
				// destroyed once.
				for (int i = this._fxList.Count - 1; i > -1; i--)
				{
					Ex_GameObject.safeDestory(this._fxList[i]);
				}
			}
			this._fxList.Clear();
		}

		public override void fire(string key, Game_Role role, Game_Role target, Game_RoleSkill skill, params object[] exData)
		{
			if (role == null || !role.rIsAlive)
			{
				return;
			}
			if (key == this._keyOnStart)
			{
				HashSet<Game_Role> selfTeam = Game_ExFunc.getSelfTeam(role);
				List<Game_Role> ownSummons = new List<Game_Role>(3);
				foreach (Game_Role teammate in selfTeam)
				{
					if(teammate == role)
						continue;
					if(teammate == null)
						continue;
					if(!teammate.rIsAlive)
						continue;
					// Only teammates that mySummon reports as the role's own summons get the
					// effect.
					if (role.mySummon(teammate, eRoleType.summon))
					{
						ownSummons.Add(teammate);
					}
				}
				using (List<Game_Role>.Enumerator enumerator = ownSummons.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						Game_Role summon = enumerator.Current;
						RefGameObject repFx = skill.getRepFx(this._pfb);
						if (repFx.loaded != null)
						{
							// The closure captures this iteration's summon, so hits are credited
							// to that summon with the cast object's extra damage.
							Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> onCastObjHit = delegate(Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamage)
							{
								if (!this._noHit)
								{
									Game_RoleSkill.onHit(summon, hitOne, skill, exDamage, fly.rTrans.right);
								}
								if (this._pfbBuff.loaded != null && hitOne != null)
								{
									hitOne.addBuff(this._pfbBuff.loaded, summon, skill, 0, 0f, true, false, 0, false, null, new object[0]);
								}
							};
							Vector3 position = summon.rTrans.position.fitOnTerrain();
							GameObject fxObj = UnityEngine.Object.Instantiate<GameObject>(repFx.loaded, position, Quaternion.identity);
							this._fxList.Add(fxObj);
							// Parenting keeps the effect on the summon as it moves.
							fxObj.transform.parent = summon.rTrans;
							Game_CastObj castObj = fxObj.GetComponent<Game_CastObj>();
							castObj._evtHit += onCastObjHit;
							castObj.init(summon, null, skill, new object[]
							{
								Vector3.zero
							});
							// The same handler is bound to the end event, so it also runs when the
							// cast object ends.
							castObj._evtEnd += onCastObjHit;
							summon.notify(new object[]
							{
								"msg_on_castObj",
								summon,
								null,
								this,
								castObj
							});
						}
					}
					// The start key returns here even when no summon qualified.
					return;
				}
			}
			if (key == this._keyOnEnd || key == _key_end)
			{
				if (this._fxList.Count > 0)
				{
					for (int i = this._fxList.Count - 1; i > -1; i--)
					{
						Ex_GameObject.safeDestory(this._fxList[i]);
					}
				}
				this._fxList.Clear();
				return;
			}
			if (key == this._keyOnMsg)
			{
				if (target == null)
				{
					return;
				}
				Action<Game_CastObj, Vector3, Game_Role, RefGameObject, float> onCastObjHit = delegate(Game_CastObj fly, Vector3 hitPos, Game_Role hitOne, RefGameObject stackPfb, float exDamage)
				{
					if (!this._noHit)
					{
						// Unlike the start branch, hits here pass zero extra damage and are
						// credited to the target.
						Game_RoleSkill.onHit(target, hitOne, skill, 0f, fly.rTrans.right);
					}
					if (this._pfbBuff.loaded != null && hitOne != null)
					{
						hitOne.addBuff(this._pfbBuff.loaded, target, skill, 0, 0f, true, false, 0, false, null, new object[0]);
					}
				};
				RefGameObject repFx = skill.getRepFx(this._pfb);
				if (repFx.loaded == null)
				{
					return;
				}
				Vector3 position = target.rTrans.position.fitOnTerrain();
				GameObject fxObj = UnityEngine.Object.Instantiate<GameObject>(repFx.loaded, position, Quaternion.identity);
				this._fxList.Add(fxObj);
				fxObj.transform.parent = target.rTrans;
				Game_CastObj castObj = fxObj.GetComponent<Game_CastObj>();
				castObj._evtHit += onCastObjHit;
				castObj.init(target, null, skill, new object[]
				{
					Vector3.zero
				});
				castObj._evtEnd += onCastObjHit;
				target.notify(new object[]
				{
					"msg_on_castObj",
					target,
					null,
					this,
					castObj
				});
			}
		}
	}
}
