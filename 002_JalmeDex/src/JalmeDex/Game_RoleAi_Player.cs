/*
 * Drives the player's role through Idle, Move and Action state components added in onInit.
 * Control(true) exits the current state and makes move a no-op until control is released. Static
 * helpers report whether the player can be controlled or should auto-path. Targets are searched by
 * distance or by path, with a fallback to any enemy already within attack reach.
 */
using CommonCode;
using UnityEngine;

namespace JalmeDex
{
	//内存Ai
	public class Game_RoleAi_Player:IGame_RoleAi
	{
		/// <summary>
		/// Selects distance-based instead of path-based target search.
		/// </summary>
		[System.NonSerialized] public bool searchTargetByDis;
		
		/// <summary>
		/// While true, the current state is exited and move requests are ignored.
		/// </summary>
		private bool _incontrol = false;

		public bool disableAutoPathForDoor;
		
		public bool incontrol
		{
			get { return _incontrol; }
		}
		
		/// <summary>
		/// False without a level, or with damage calculation stopped and no active battle UI, or
		/// with a dead or AI-less player. Otherwise it mirrors whether the player's AI is enabled.
		/// </summary>
		public static bool CanControl()
		{
			if (Game_Level.rwInst == null)
			{
				return false;
			}

			if (Game_GlbRtData._gStopCalDamage)
			{
				if (Glb<Ui_Battle>.Inst == null || Glb<Ui_Battle>.Inst.gameObject.activeInHierarchy == false)
				{
					return false;
				}
			}
			
			var player = Game_Level.rwInst.rPlayer;
			if (player == null || player.rIsAlive == false || player.rAi == null)
			{
				return false;
			}

			return player.rAi.enabled;
		}

		public static bool CanAutoPath()
		{
			// Auto-path is used when the setting is on or when the player cannot be controlled.
			if (Game_SaveLoad.autoFindPath || !CanControl())
			{
				return true;
			}

			return false;
		}
		
		private static IProduct create(object[] msg)
		{
			var go = msg.getVal<GameObject>(0, null);
			if (go == null)
			{
				return null;
			}

			return go.AddComponent<Game_RoleAi_Player>();
		}

		public void Control(bool value)
		{
			_incontrol = value;
			
			if (value)
			{
				if (_curState != null)
				{
					_curState.Exit();
					_curState = null;
				}
			}
			else
			{
				startState(AI_State_Type.Idle);
			}
		}

		protected override void onInit()
		{
			base.onInit();

			// States are registered before the skill check, so they exist even when init stops
			// early.
			_roleStateDic[AI_State_Type.Idle] = gameObject.AddComponent<AI_State_Player_Idle>();
			_roleStateDic[AI_State_Type.Move] = gameObject.AddComponent<AI_State_Player_Move>();
			_roleStateDic[AI_State_Type.Action] = gameObject.AddComponent<AI_State_Player_Action>();

			if (_role.rRtSkills == null)
			{
				return;
			}

			startState(AI_State_Type.Idle);
		}

		//bActive决定start调用的顺寻
		public override void to(bool bActive)
		{
			enabled = bActive;
			if (bActive)
			{
				//脚本在前面，自动active的顺序在后面
				startState(AI_State_Type.Idle);
			}
			else
			{
				if (_curState != null)
				{
					_curState.Exit();
				}
			}
		}

		/// <summary>
		/// 距离目标差，负为攻击距离内，正为超出攻击距离
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		public override float getAtkDisToTarget(Game_Role target)
		{
			// Returns squared distance minus squared reach, so only its sign is a distance check.
			// Example: base skill atkDis 2 overrides the role value, sizes 0.5 + 0.5 give reach 3,
			// and a target 2 away yields 4 − 9 = −5, inside reach.
			var dir = target.rTrans.position - _role.rTrans.position;
			dir.y = 0f;
			var disSqr = dir.sqrMagnitude;
			
			var reach = Ex.getProp(_role.getFData(), eRolePropType.atkDis, _role);
			var skill = _role.rBaseSkill;
			if (skill != null)
			{
				var skillReach = Ex.getProp(skill.rRunData, eRoleSkillPropType.atkDis);
				if (skillReach > 0f)
				{
					//skill中有的话，以skill的为主
					reach = skillReach;
				}
			}
			
			reach += _role.rMisc._colSize + target.rMisc._colSize;
			reach = Mathf.Max(1f, reach);
			
			return disSqr - reach * reach;
		}

		//查找最靠近的目标 return：目标
		public override void searchTarget_closest()
		{
			Game_Role target;
			if (searchTargetByDis)
			{
				target = glbSearchTarget();
			}
			else
			{
				target = glbSearchTarget_byPath();
			}
			
			// With this flag set, a found target outside reach is discarded.
			if (disableAutoPathForDoor)
			{
				if (target != null)
				{
					if (getAtkDisToTarget(target) >= 0f)
					{
						target = null;
					}
				}
			}
			
			if (target == null)
			{
				//没搜到就去最近的人那里，如果有人的话
				var roleArr = gameObject.layer == Ex.toInt(eLayer.team_0) ? GameRolesManager.rTeam_1 : GameRolesManager.rTeam_0;
				// Fallback: the first live, visible opposing-team role that passes the default
				// check and is already within reach.
				foreach (var role in roleArr)
				{
					if (role == null || role.rIsAlive == false || role.rwStealth)
					{
						continue;
					}

					if (!defCheckCondition(role))
					{
						continue;
					}

					if (getAtkDisToTarget(role) >= 0f)
					{
						continue;
					}

					target = role;
					break;
				}
			}
			
			_target = target;
		}
		
		/// <summary>
		/// 告诉周围的自己人有人不错
		/// </summary>
		/// <param name="target"></param>
		/// <param name="radius"></param>
		protected override void notityAlly (Game_Role target, float radius = 9f)
		{
			//限制一定范围内的才发出提示
			var center = _role.rTrans.position;
			center.y += radius * 2f;
            
			var layerMask = 1 << _role.gameObject.layer;
			var roles = Physics.SphereCastAll(center, radius, Vector3.down, radius * 4f, layerMask);
			if (roles.Length != 0)
			{
				foreach (var role in roles)
				{
					var enemy = role.collider.GetComponent<Game_Role>();
					if (enemy == _role || enemy == null || enemy.rIsAlive == false || enemy.rAi == null)
					{
						continue;
					}

					enemy.rAi.onNotify(target, _role);
				}
			}
		}

		/// <summary>
		/// Empty, so the player ignores ally alerts.
		/// </summary>
		public override void onNotify(Game_Role target, Game_Role sender)
		{
		}

		#region search enemy

		protected override void onLockTarget(Game_Role target)
		{
			//被人锁定了
			_target = target;
			freePosLock();
			changeState(AI_State_Type.Action);
		}
		
		//重新寻找目标
		public override void reTarget(Game_RoleSkill skill=null)
		{
			// No retargeting while a position lock is active.
			if (rwLockPos != Vector3.zero)
			{
				return;
			}

			if (skill)
			{
				Game_Role curTarget = null;
				// With a skill, the target is the first live, visible enemy that passes the
				// default check and the skill's use condition, or null if none does.
				var roles = gameObject.layer == Ex.toInt(eLayer.team_0) ? GameRolesManager.rTeam_1 : GameRolesManager.rTeam_0;
				foreach (var role in roles)
				{
					if (role == null || role.rIsAlive == false || role.rwStealth)
					{
						continue;
					}

					if (!defCheckCondition(role))
					{
						continue;
					}

					if (!skill.checkUseCondition(role, false, true, true))
					{
						continue;
					}
					
					curTarget = role;
					break;
				}

				_target = curTarget;
			}
			else
			{
				searchTarget_closest();
			}
			
			if (_target != null)
			{
				changeState(AI_State_Type.Action);
			}
		}
		
		public override void freePosLock()
		{
			// Clears the player's own position lock and the level's stay-move position.
			_lockPos = Vector3.zero;
			//如果有怪物正压在我的锁定角色的头上，怪物行为状态机的切换会覆盖玩家力
			if (Game_Level.rwInst != null)
			{
				Game_Level.rwInst._stayMovePos = Vector3.zero;
			}
		}

		#endregion
		
		#region move
		public override void move(Vector3 targetPos, bool isLockPos = false)
		{
			// Ignored while under external control or disabled. It is refused with a hint while a
			// locked target's timeout runs.
			if (incontrol)
			{
				return;
			}

			if (enabled == false)
			{
				return;
			}
			
			if (rwLockTarget != null && _lockTargetTimeOut > 0f)
			{
				Game_ExFunc.popHintMsg("hint_angry", _role.rHitPos, default(Color), default(Vector3), _role);
				return;
			}

			if(isLockPos)
			{
				_lockPos = targetPos;
			}

			//目的地是障碍物，就不走了
			var grid = Game_TileMap.getStandGrid(targetPos);
			// Destinations with no grid, no tile unless a bridge, or a non-role object are
			// rejected, and any position lock just set is released.
			if (grid == null || ((grid.rwTile == null && !grid.rIsBridge)
			|| (grid.rwObj != null && grid.rwObj is Game_Role == false)))
			{
				if(isLockPos)
				{
					freePosLock();
				}
                
				return;
			}
			
			//移动的时候就强行打断
			if (_role.canAction())
				_role.actionStop();
			
			// The current action is interrupted when the role can act, then the Move state takes
			// the destination.
			changeState(AI_State_Type.Move, targetPos, endStay: true);
		}
		#endregion
	}
}
