/*
 * Pairs skill prefabs with cooldowns and drives a guide role built on the ally AI. It chooses a
 * next skill from those pairs, tracks timed cooldowns in coroutines and replaces the Action state
 * with its own. GoOut walks the role in random axis directions until the next step leaves walkable
 * tiles. If a point 12 units further on is also off the map, the role plays a jump-out, arcs down
 * off the edge, sends a kill message to the level and deletes itself.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Spine;
using UnityEngine;

namespace JalmeDex
{
	[Serializable]
	public class AutoSkill
	{
		public RefGameObject _skill;
		/// <summary>
		/// A positive value is a real-time cooldown tracked by this AI. Zero defers to the skill's
		/// own canUse, and a negative value makes the skill always eligible.
		/// </summary>
		public float _cd;
	}
	
	//不可攻击的跟随玩家角色AI
	public class Game_RoleAi_GuideMan : Game_RoleAi_Ally
	{
		public AutoSkill[] _autoSkills;
		[SerializeField] protected string _runAni;
		[SerializeField] protected string _jumpOutAni;
		[SerializeField] private string _jumpFallAni;
		
		[SerializeField] protected float _runSpdMul = 5f;
		
		//当前帧控制的方向,和上一次使用的方向
		private Vector3 _dir;
		private int _lastDirI = -1;
		
		Game_RoleSkill _nextSkill = null;

		//冷却中的技能
		private List<AutoSkill> _skillCoolingList = new List<AutoSkill>();

		private static IProduct create(params object[] msg)
		{
			GameObject go = Ex.getVal(msg, 0, (GameObject)null);
			if (go == null) return null;
			Game_RoleAi_Ally ai = go.AddComponent<Game_RoleAi_GuideMan>();
			return ai;
		}

		/// <summary>
		/// Skips the base init, so the guide's own Action state replaces the ally one.
		/// </summary>
		protected override void onInit()
		{
			_roleStateDic[AI_State_Type.Idle] = gameObject.AddComponent<AI_State_Ally_Idle>();
			_roleStateDic[AI_State_Type.Move] = gameObject.AddComponent<AI_State_Ally_Move>();
			_roleStateDic[AI_State_Type.Action] = gameObject.AddComponent<AI_State_GuideMan_Action>();
			
			_nextSkill = null;
			UpdateNextSkill();

			if (_role.rRtSkills == null) return;
			startState(AI_State_Type.Idle);
		}

		//技能攻击距离检测
		public override Game_RoleSkill isTargetOutAtkRange(Game_Role target, bool skipCd = false)
		{
			if (target == null) return null;
			if (_role == null) return null;
			Vector3 dir = target.rTrans.position - _role.rTrans.position;
			dir.y = 0;
			float dis = dir.sqrMagnitude;

			// The choice is refreshed on every range check, so the skill tested can change between
			// calls.
			UpdateNextSkill();
			Game_RoleSkill baseSkill = _nextSkill;

			float skDis = baseSkill.getAtkDis();
			float atkDis = skDis > 0 ? skDis : Ex.getProp(_role.getFData(false), eRolePropType.atkDis, _role);
			atkDis += _role.rMisc._colSize + target.rMisc._colSize;
			atkDis = Mathf.Max(1.0f, atkDis);
			if (dis > atkDis * atkDis) return null;
			return baseSkill;
		}


		/// <summary>
		/// The skill stays in the cooling list for _cd seconds of real time, regardless of game
		/// time scaling.
		/// </summary>
		IEnumerator coCoolingSkill(AutoSkill autoSkill)
		{
			_skillCoolingList.Add(autoSkill);
			yield return new WaitForSecondsRealtime(autoSkill._cd);
			_skillCoolingList.Remove(autoSkill);
		}

		public override void SkillUse(Game_RoleSkill skill)
		{
			if (skill == null) return;
			
			for (int i = 0; i < _autoSkills.Length; i++)
			{
				// Only the first auto skill whose prefab name matches starts a cooldown.
				if (_autoSkills[i]._skill.loaded.name == skill.name)
				{
					if (_autoSkills[i]._cd > 0)
					{
						StartCoroutine(coCoolingSkill(_autoSkills[i]));
					}
					break;
				}
			}

			skill.use();
		}

		public void UpdateNextSkill()
		{
			if (_role == null) return;
			if (_autoSkills.Length == 0)
			{
				_nextSkill = _role.rBaseSkill;
				return;
			}

			var canUseSkills = new List<Game_RoleSkill>();
			
			List<Game_RoleSkill> rRtSkills = _role.rRtSkills;
			for (int i = 0; i < _autoSkills.Length; i++)
			{
				var skill = rRtSkills.Find(val => val.name == _autoSkills[i]._skill.loaded.name);
				if (skill)
				{
					if (_autoSkills[i]._cd > 0)
					{
						// The first timed skill not cooling is returned at once, so the order of
						// _autoSkills sets priority among timed skills.
						if (_skillCoolingList.IndexOf(_autoSkills[i]) < 0)
						{
							_nextSkill = skill;
							return;
						}
					}
					else if (_autoSkills[i]._cd == 0)
					{
						if(skill.canUse())
							canUseSkills.Add(skill);
					}
					else
					{
						canUseSkills.Add(skill);
					}
				};
			}

			// Falls back to the base skill when no untimed skill qualifies.
			if (canUseSkills.Count > 0)
				_nextSkill = canUseSkills.randGet(_role.rBaseSkill);
			else
				_nextSkill = _role.rBaseSkill;
		}
		
		public void GoOut()
		{
			if (_role == null) return;
			
			changeState(AI_State_Type.Move);
			changeAi(coGoOut());
		}
		
		private void randDir()
		{
			// Picks one of four axis directions. Rolling the same index as last time flips it, so
			// with a last index of 2 a new roll of 2 gives back.
			int dirI = UnityEngine.Random.Range(0, 4);
			if (dirI == 0) //上
				_dir = Vector3.right;
			else if (dirI == 1) //下
				_dir = Vector3.left;
			else if (dirI == 2) //左
				_dir = Vector3.forward;
			else
			{
				_dir = Vector3.back;
			}

			if (dirI == _lastDirI)
			{
				//反方向
				_dir = -_dir;
			}

			_lastDirI = dirI;
		}

		IEnumerator coGoOut()
		{
			while (true)
			{
				randDir();
				while (true)
				{
					if (_role == null) yield break;
					if (_role.rCanStep)
					{
						float spd = _role.getMoveSpd(true) * _runSpdMul;
						spd = Mathf.Max(0.0f, spd) * Glb.rGameDTime;
						Vector3 pos = _role.rTrans.position + _dir * spd;
						pos = pos.fitOnTerrain();
						var outGrid = Game_TileMap.getStandGrid(pos);
						// Stepping stops at the first position with no standing grid or tile,
						// leaving the role on its last valid spot. While rCanStep is false only
						// the run animation plays.
						if (outGrid == null || outGrid.rwTile == null) break;
						_role.rTrans.position = pos;
						_role.rwDir = _dir;
						_role.updateGrid();
					}
					_role.changeAni(_runAni);
					yield return null;
				}

				if (_role == null) yield break;

				_role.rwDir = _dir;
				var jumpStartPos = _role.rTrans.position;
				// Probes 12 units ahead; if ground exists there, the outer loop picks a new
				// direction instead of jumping.
				Vector3 jumpOutPos = jumpStartPos + _dir * 12f;
				
				var dstGrid = Game_TileMap.getStandGrid(jumpOutPos);
				if (dstGrid == null || dstGrid.rwTile == null)
				{
					jumpOutPos.y -= 10; //跳出
					
					if (_role == null) yield break;
					var ani = _role.changeAni(_jumpOutAni, false, false);
					if (ani == null) yield break;

					// Waiting ends on an animation event, the animation's end, or a one-second
					// fallback, whichever comes first.
					var bStop = true;
					ani.Event += (e, t) => bStop = false;
					ani.End += t => bStop = false;
					Ex.delayCallAbsLite(1.0f, () => bStop = false);
					while (bStop)
					{
						yield return null;
					} //角色的跳出动画

					if (_role == null) yield break;

					_role.changeAni(_jumpFallAni);

					//平滑跳转由一个点到另外一个点												
					Vector3 posDis = jumpOutPos - jumpStartPos;
					// Tweens from 0 to 1 over one second. It moves in a straight line toward a
					// point 10 units lower and adds the default curve times 4.5 as height. At 0.5
					// the role is halfway, raised by the curve's value at 0.5 times 4.5.
					DOTween.To(() => 0f,
							val =>
							{
								if (_role == null) return;
								var nextPos = jumpStartPos + posDis * val;
								nextPos.y += Vals.Inst._curves._defCurve.Evaluate(val) * 4.5f;
								_role.rTrans.position = nextPos;
							},
							1, 1.0f)
						.OnComplete(() => bStop = false);

					Ex.delayCallLite(1.0f, () => bStop = false);
					// Reset after the tween and the second fallback are armed, so this wait covers
					// only the fall.
					bStop = true;
					while (bStop)
					{
						yield return null;
					} //角色跳出地图的等待
					
					if (_role == null) yield break;

					// The level receives a kill message, and after half a second of real time the
					// role removes itself.
					Game_Level.rwInst.onMsg("msg_on_kill");
					yield return new WaitForSecondsRealtime(0.5f);
					_role.del();
					yield break;
				}
			}
		}
		
	}
}
