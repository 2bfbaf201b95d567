/*
 * Runs a persistent summoned object that, while its cast skill is set, waits a cooldown and then
 * fires that skill's "portal" events from its own position. It repeats the firing at fixed
 * intervals when the skill has a repeat count. A stay effect is spawned and parented to the role
 * on init.
 */
using CommonCode;
using UnityEngine;
using System.Collections;
using Object = UnityEngine.Object;

namespace JalmeDex
{
	// 一直存在场景中的召唤物
	public class Game_RoleAi_Portal : IGame_RoleAi
	{
		[SerializeField] private RefGameObject _fxStay;
		
		private Game_RoleSkill _castSkill;

		/// <summary>
		/// Floor applied to the chosen cooldown.
		/// </summary>
		[SerializeField] private float _minCd;//cd时间
		
		/// <summary>
		/// When positive, it replaces the skill's own cooldown.
		/// </summary>
		[SerializeField] private float _summonCd;//cd时间

		private Vector3 _pos;
		
		private static float _repeatInv = 0.5f;//连续释放的间隔
		
		
		private static IProduct create(object[] msg)
		{
			var go = msg.getVal<GameObject>(0, null);
			if (go == null)
			{
				return null;
			}

			return go.AddComponent<Game_RoleAi_Portal>();
		}

		protected override void onInit()
		{
			base.onInit();

			var go=Object.Instantiate<GameObject>(_fxStay.loaded, _role.rTrans.position, Quaternion.identity);
			go.transform.parent = _role.rTrans;
		}

		public override void to(bool bActive)
		{
			enabled = bActive;

			if (bActive)
			{
				changeAi(coAction());
			}
			else
			{
				changeAi(null);
			}
		}
	
		private IEnumerator coAction()
		{				
			// The loop runs only while _castSkill is set. If it is null at start, the coroutine
			// ends after one frame.
			while (_castSkill != null)
			{
				// Example: skill cd 3, _summonCd 2 and _minCd 2.5 give 2, then max(2, 2.5) = 2.5
				// seconds.
				var cd = Ex.getProp(_castSkill.rRunData, eRoleSkillPropType.cd);
				
				//多次释放时间的递减时间
				if (_summonCd > 0)
				{
					cd = _summonCd;
				}

				if (_minCd > 0)
				{
					cd = CommonCode.Ex.max(cd, _minCd);
				}

				yield return new WaitForSeconds(cd);
				
				if (_castSkill == null)
				{
					yield break;
				}

				Game_Role target = null;
				// A target is passed only for target-range skills, taken from the skill owner's
				// current AI target.
				if (_castSkill.rUseCondition._searchRange == eRoleSkill_SearchRange.target)
				{
					target = _castSkill.rRole.rAi.rwTarget;
				}
				
				if (_castSkill.checkUseCondition(target))
				{
					_pos = _role.rTrans.position;
					//普通释放
					_castSkill.fireEvts("portal", _role.rwSummoner, target,_castSkill, _pos, _role);
					
					//多段释放
					var repeatCount = Ex.getProp(_castSkill.rRunData, eRoleSkillPropType.repeat);
					// Extra fires come 0.5 s apart. The repeat count is re-read on each iteration,
					// and a cleared skill is skipped.
					if (repeatCount > 0)
					{
						for (int j = 0; j < Ex.getProp(_castSkill.rRunData, eRoleSkillPropType.repeat); j++)
						{
							yield return new WaitForSeconds(_repeatInv);
							if (_castSkill != null)
							{
								_castSkill.fireEvts("portal", _role.rwSummoner, target,_castSkill, _pos, _role);
							}
						}
					}

					target = null;
				}
			}

			yield return null;
		}
	}
}
