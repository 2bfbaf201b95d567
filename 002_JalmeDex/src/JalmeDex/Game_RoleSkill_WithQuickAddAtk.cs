/*
 * Runs a passive skill whose coroutine, started in Start, applies _addBuff every _timeInv seconds
 * while the owner lives. The buff goes to each member of the owner's team that has a buff tagged
 * "quick". It applies only when every condition-check component on the same object passes. use
 * does nothing but return true.
 */
using System.Collections;
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	public class Game_RoleSkill_WithQuickAddAtk : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField] private RefGameObject _addBuff;
		[SerializeField] private float _timeInv = 1;
		
		private IEnumerator _coBuffArea;
		private IGame_ConditionCheck_Role[] _casterConditionList;
		
		public override bool isActionSkill()
		{
			return false;
		}
		public override bool canUse()
		{
			if (getFormType() != eRoleSkill_FormType.none)
			{
				return true;
			}

			// Mana is checked only until Start stores the coroutine.
			if (_coBuffArea == null)
			{
				if (!isManaOk())
				{
					return false;
				}
			}

			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			return true;
		}
		
		void buff_affect()
		{
			if (!checkCaster(_role, null))
			{
				return;
			}
			foreach (var target in _role.getSelfTeam())
			{
				if (target.hasBuffWithTag("quick"))
				{
					target.addBuff(_addBuff.loaded, _role, this);
				}
			}
		}
		
		IEnumerator coBuffArea_always()
		{
			// Starting at zero applies the buff on the first frame, then once per interval.
			float timeStamp = 0;
			while (true)
			{
				if (!_role.rIsAlive)
				{
					yield break;
				}
				if (timeStamp > 0)
				{
					timeStamp -= Glb.rGameDTime;
				}
				else
				{
					timeStamp = _timeInv;
					buff_affect();
				}
				yield return null;
			}
		}
		
		bool checkCaster(Game_Role caster, Game_Role another)
		{
			if (_casterConditionList == null)
			{
				return true;
			}

			foreach (IGame_ConditionCheck_Role checker in _casterConditionList)
			{
				if (!checker.ICheckRoleCondition(caster, another))
				{
					return false;
				}
			}

			return true;
		}
		
		private void Awake()
		{
			// GetComponents returns an empty array when none exist, so checkCaster then passes
			// every time.
			_casterConditionList = GetComponents<IGame_ConditionCheck_Role>();
		}
		
		private void Start()
		{
			// Any earlier coroutine is ended before a new one starts, so only one loop runs.
			if (_coBuffArea != null)
			{
				Glb.endCo(_coBuffArea);
				_coBuffArea = null;
			}
			Glb.startCo(_coBuffArea=coBuffArea_always());
		}
	}
}
