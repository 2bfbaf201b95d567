/*
 * Runs a monster AI that stays leashed to the areas listed by its Game_RoleSkill_AddArea child,
 * chases targets by tile path and casts skills from weighted command groups. Behaviour is a set of
 * coroutines swapped through changeAi: coIdle polls for a target or a leash breach, coAction runs
 * commands and walks toward the target, coMove walks back to _closestWebPos and coBackTerrain
 * returns a stranded role to a standable grid. Each of them ends by handing control to another
 * coroutine, usually coIdle. _target, _closestWebPos and the command tables built by initCmdGrps
 * are shared by all of them, and initCmdGrps must run before randCmdGrp is called.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using JsonFx.Json;
using Object = UnityEngine.Object;

namespace JalmeDex
{
	//蜘蛛
	public class Game_RoleAi_MonAdv_Spider : Game_RoleAi_MonAdv
	{
		/// <summary>
		/// Leash distance. It is added to each area's radius, or used alone against _closestWebPos
		/// when no live area exists.
		/// </summary>
		[SerializeField] private float _disLimit = 6f;

		/// <summary>
		/// Starts at the spawn position in onInit. isOutWeb overwrites it with the nearest area
		/// position while the role is outside every area, and coMove walks back to it.
		/// </summary>
		private Vector3 _closestWebPos;

		/// <summary>
		/// Filled lazily by the first isOutWeb call, from the Game_RoleSkill_AddArea found under
		/// the role.
		/// </summary>
		private List<Game_CastObj> _areaList;//增加视野的技能释放物

		/// <summary>
		/// Factory entry. msg[0] must be the GameObject to attach to; without one, nothing is
		/// created.
		/// </summary>
		private static IProduct create(object[] msg)
		{
			var go = msg.getVal<GameObject>(0, null);
			if (go == null)
			{
				return null;
			}

			return go.AddComponent<Game_RoleAi_MonAdv_Spider>();
		}

		protected override void onInit()
		{
			base.onInit();

			// With no runtime skills, init stops here: no command groups are built and no
			// coroutine starts.
			if (_role.rRtSkills == null)
			{
				return;
			}
            
			_closestWebPos = _role.rTrans.position;
            
			initCmdGrps();
			changeAi(coIdle());
		}
        
		/// <summary>
		/// Stops the running skill unless it is a death-trigger skill. It then swaps in the new
		/// commands, rebuilds the weighted groups and restarts from idle.
		/// </summary>
		public void changeAiCmd(KeyValI[] aiCmd)
		{
			if (_role.rActionSkill != null && !_role.rActionSkill.isDeadTriggerSkill())
			{
				_role.actionStop(null);
			}

			_aiCmd = aiCmd;
            
			initCmdGrps();
			changeAi(coIdle());
		}
                
		/// <summary>
		/// Each _aiCmd key is a comma-separated command list and each value is its weight. _rate
		/// holds the running total, so groups form back-to-back ranges. Example: weights 3, 0, 5
		/// give rates 3, 4, 9 and a total of 9.
		/// </summary>
		private void initCmdGrps()
		{
			_totalRandVal = 0;
			_cmdGrps = new AiCmdGrp[_aiCmd.Length];
			for (int i = 0; i < _aiCmd.Length; ++i)
			{
				var cmdGrp = new AiCmdGrp();
                
				var cmds = _aiCmd[i]._key.Split(',');
				var cmdList = new List<string>(cmds.Length);
				for (int j = 0; j < cmds.Length; ++j)
				{
					var cmd = cmds[j].Trim();
					cmdList.Add(cmd);
				}

				cmdGrp._cmdList = cmdList.ToArray();

				cmdGrp._weight = _aiCmd[i]._val;
				// A weight of zero or less still counts as 1, so every group keeps a non-empty
				// range and the rates strictly increase.
				_totalRandVal += Mathf.Max(cmdGrp._weight, 1);
				cmdGrp._rate = _totalRandVal;
                
				_cmdGrps[i] = cmdGrp;
			}
		}

		public override void to(bool bActive)
		{
			enabled = bActive;

			if (bActive)
			{
				changeAi(coIdle());
			}
			else
			{
				changeAi(null);
			}
		}

		/// <summary>
		/// 是否离目标过远了
		/// </summary>
		/// <param name="target"></param>
		/// <returns></returns>
		private bool isTargetOutAtkRange(Game_RoleSkill skill, Game_Role target)
		{
			if (target == null)
			{
				return false;
			}

			var dir = target.rTrans.position - _role.rTrans.position;
			dir.y = 0f;
			var disSqr = dir.sqrMagnitude;

			// Reach is the skill distance plus both collision sizes, floored at 1. Example: atkDis
			// 2 and sizes 0.5 + 0.5 give 3. A target 3.5 away on the ground plane gives 12.25 > 9,
			// so it is out of range.
			float val = skill.getAtkDis();
			val += _role.rMisc._colSize + target.rMisc._colSize;
			val = Mathf.Max(1f, val);
			
			if (disSqr > val * val)
			{
				return true;
			}

			return false;
		}
        
		/// <summary>
		/// Allies are alerted only when the first target is acquired. An empty search keeps the
		/// current target rather than clearing it.
		/// </summary>
		private void searchTarget_closest()
		{
			var target = glbSearchTarget();
			if (_target == null && target != null)
			{
				notityAlly(target);
			}

			if (target != null)
			{
				_target = target;
			}
		}

		private AiCmdGrp randCmdGrp()
		{
			// The integer Range excludes its maximum. With rates 3, 4, 9, the values 0–2 pick the
			// first group, 3 picks the second and 4–8 pick the third. An empty table throws.
			var randVal = UnityEngine.Random.Range(0, _totalRandVal);
			foreach (var cmd in _cmdGrps)
			{
				if (randVal < cmd._rate)
				{
					return cmd;
				}
			}

			throw new UnityException("no cmd grp!");
		}
        
		/// <summary>
		/// 告诉周围的自己人有人不错
		/// </summary>
		/// <param name="target"></param>
		/// <param name="radius"></param>
		private void notityAlly(Game_Role target, float radius = 9F)
		{
			//限制一定范围内的才发出提示
			var center = _role.rTrans.position;
			// The sphere starts 2×radius above the role and sweeps down 4×radius, covering a
			// vertical band around it. Only colliders on the role's own layer are hit.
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
		/// Only a role without a target adopts the alert and relays it. Relaying stops because
		/// every role that already has a target ignores further alerts, including the original
		/// sender.
		/// </summary>
		public override void onNotify(Game_Role target, Game_Role sender)
		{
			if (_target != null)
			{
				return;
			}

			_target = target;
			if (_target == null)
			{
				return;
			}

			notityAlly(target);
		}

		/// <summary>
		/// Being locked onto skips idle and goes straight to the action loop.
		/// </summary>
		protected override void onLockTarget(Game_Role target)
		{
			//被人锁定了
			_target = target;
			changeAi(coAction());
		}

		//闲置
		private IEnumerator coIdle()
		{
			// A random 0–0.25 s start delay keeps several spiders from acting on the same frame.
			float idleTime = UnityEngine.Random.Range(0f, 0.25f);
			yield return new WaitForSeconds(idleTime);

			while (true)
			{
				//在没有从打击中恢复过来前，只能闲置
				if (!_role.canAction(false))
				{
					yield return null;
					continue;
				}

				// Outside the leash, it hands control to coMove toward the nearest area position
				// that isOutWeb just recorded.
				if (isOutWeb())
				{
					changeAi(coMove(_closestWebPos));
				}

				// Only grounded roles, with fly height under 0.1, check whether their terrain spot
				// is standable.
				if (_role.rMisc._flyHeight.x < 0.1f)
				{
					var pos = Game_ExFunc.fitOnTerrain(_role.rTrans.position);
					if (!Game_ExFunc.checkStandPosValid(pos))
					{
						changeAi(coBackTerrain());
						yield break;
					}
				}

				searchTarget_closest();
				if (_target != null)
				{
					changeAi(coAction());
					yield break;
				}

				yield return new WaitForSeconds(0.25f);
			}
		}
		
		/// <summary>
		/// When facing, it turns toward the target each frame and counts down by game delta time,
		/// stopping early once the target is gone. Otherwise it just waits.
		/// </summary>
		private IEnumerator coStay(float time, bool faceTarget = true)
		{
			if (faceTarget)
			{
				while (time > 0f)
				{
					if (_target == null || _target.rIsAlive == false)
					{
						break;
					}
					
					var dir = _target.rTrans.position - _role.rTrans.position;
					dir.y = 0f;
					_role.rwDir = dir.normalized;

					time -= Glb.rGameDTime;

					yield return null;
				}
			}
			else
			{
				yield return new WaitForSeconds(time);
			}
		}

		//进行动作
		protected override IEnumerator coAction()
		{
			//刚开始不需要限制距离
			Ex.setProp(_role.rRunData, eRolePropType.aiDis, 1000);
			
			// Each pass picks a skill from the current group starting at cmdIndex, walks into
			// range if needed and uses it. cmdIndex advances when a skill fires, is skipped as
			// unusable, or its approach times out.
			Game_RoleSkill castSkill = null;
			var cmdGrp = randCmdGrp();
			int cmdIndex = 0;
			// A random offset of up to 1 on x and z is added to every waypoint, so several chasers
			// do not converge on the same grid centre.
			var randPosOff = new Vector3(UnityEngine.Random.Range(-1f, 1f), 0f, UnityEngine.Random.Range(-1f, 1f));
			// Time budget for approaching one command. It carries over between passes and is
			// refilled only after it runs out.
			float pathTimeOut = _cmdTimeOut;
			while (true)
			{
				//在没有从打击中恢复过来前，只能闲置
				if (!_role.canAction(false))
				{
					yield return null;
					continue;
				}

				if (isOutWeb())
				{
					changeAi(coMove(_closestWebPos));
					break;
				}

				if (_target == null || _target.rIsAlive == false || _target.rwStealth)
				{
					_role.changeAni();
					changeAi(coIdle());
					yield break;
				}

				// Once a group is used up, another group is drawn by weight before this pass reads a
				// command, so the cast after the last one does not use up its first command.
				if (cmdIndex >= cmdGrp._cmdList.Length)
				{
					cmdIndex = 0;
					cmdGrp = randCmdGrp();
				}

				Game_TileMap_Grid grid1, grid2;
				
				//开始一轮指令
				for (int i = cmdIndex; i < cmdGrp._cmdList.Length; i++)
				{
					// Commands read as name-argument split on '-'. "stay-0.8" idles 0.8 s (0.5 by
					// default) and advances. "baseAtk" means the base skill, and any other name is
					// looked up among the runtime skills. An unusable skill is skipped and the
					// loop moves on. A usable one receives the parsed parts and stays current.
					var cmdData = cmdGrp._cmdList[i].Split('-');
					if (cmdData[0].Equals("stay"))
					{
						_role.changeAni();
						yield return new WaitForSeconds(cmdData.getVal(1, 0.5f));
						++cmdIndex;
						break;
					}

					var cmd = cmdData[0];
					if (cmdData[0].Equals("baseAtk"))
					{
						castSkill = _role.rBaseSkill;
					}
					else
					{
						castSkill = _role.rRtSkills.Find(val => val.name.Equals(cmdData[0]));
						CommonCode.Ex.assert(castSkill, "no cast skill : " + cmd);
					}

					if (!castSkill.canUse())
					{
						castSkill = null;
						++cmdIndex;
						continue;
					}
					
					castSkill.onMsg(cmdData);
					break;
				}

				// If every remaining command was skipped, the base skill is used. cmdIndex is then
				// past the end, so the next pass draws a new group.
				if (castSkill == null)
				{
					castSkill = _role.rBaseSkill;
				}

				//目标太远就靠近
				if (isTargetOutAtkRange(castSkill, _target))
				{
					//寻路向目标靠近
					grid1 = Game_TileMap.getStandGrid(_role.rTrans.position);
					grid2 = Game_TileMap.getStandGrid(_target.rTrans.position);
					var path = Ai_Generic.findPath(grid1, grid2, Game_TileMap_Grid.isBlocked, 496);
					// No route to the target: pause facing it for 0.5 s, then fall back to idle.
					if (path == null || path.Count == 0)
					{
						_role.changeAni();
						yield return coStay(0.5f);
						changeAi(coIdle());
						yield break;
					}
					
					// The target is re-searched every 0.25 s. A different result, even null,
					// replaces _target and leaves the path loop so the next pass re-plans or goes
					// idle.
					float reSearchCd = 0.25f;
					while (pathTimeOut > 0f && path.Count > 0)
					{
						//在没有从打击中恢复过来前，只能闲置
						if (!_role.canAction(false))
						{
							yield return null;
							continue;
						}

						if (isOutWeb())
						{
							changeAi(coMove(_closestWebPos));
							yield break;
						}

						//警觉模式，如果是敌人自动识别脱战才有
						if (_role.rCanStep)
						{
							//如果目标有变，要重新搜索寻路
							if (_target == null || _target.rIsAlive == false || _target.rwStealth)
							{
								_role.changeAni();
								changeAi(coIdle());
								yield break;
							}

							if (reSearchCd > 0f)
							{
								reSearchCd -= Glb.rGameDTime;
							}
							else
							{
								reSearchCd = 0.25f;
								var curTarget = glbSearchTarget();
								if (curTarget != _target)
								{
									_target = curTarget;
									break;
								}
							}

							var nextGrid = path.First.Value as Game_TileMap_Grid;

							//移动的时候如果发现自己可以攻击就尝试攻击
							if (!isTargetOutAtkRange(castSkill, _target))
							{
								// In range mid-path: fire if possible and advance the command,
								// otherwise stand 0.3 s. Either way the path loop ends.
								if (castSkill.canUse() && castSkill.use())
								{
									castSkill = null;
									++cmdIndex;
									yield return null;
									break;
								}
                                
								_role.changeAni();
								yield return new WaitForSeconds(0.3f);
								break;
							}
							
							//寻找下一个点
							var moveSpd = _role.getMoveSpd();
							var moveVal = moveSpd * Glb.rGameDTime;
							var targetPos = nextGrid.rCenterPos + randPosOff;
							var dir = targetPos - _role.rTrans.position;
							dir.y = 0f;
							_role.rwDir = dir.normalized;
							// If the waypoint is farther than this frame's step, take a step.
							// Otherwise pop the waypoint.
							if (dir.sqrMagnitude > moveVal * moveVal)
							{
								var nextPos = _role.rTrans.position + _role.rwDir * moveVal;
								var checkGrid = Game_TileMap.getStandGrid(nextPos);
								var checkRole = checkGrid != null ? checkGrid.rwObj as Game_Role : null;
								// The step is blocked by a missing, empty-marked or temp-marked
								// grid. Unless the role can pass objects, it is also blocked by a
								// grid holding a role other than itself or the target.
								if (checkGrid == null || checkGrid.rwObj == Const._objEmpty || checkGrid.rwObj == Const._objTemp ||
								(Ex.getPropBool(_role.getFData(), eRolePropType.passObjBlock) == false && checkRole != null && checkRole != _role && checkRole != _target))
								{
									//走着走着下一个路径点不能走了，另外又不是自己的目的地
									if (nextGrid == checkGrid ||
									(nextGrid.rwObj != null && nextGrid.rwObj != _target))
									{
										//find path to target object
										grid1 = Game_TileMap.getStandGrid(_role.rTrans.position);
										// The re-plan avoids occupied grids. On failure it pauses
										// and leaves the path loop; on success it waits a frame
										// and follows the new path.
										grid2 = Game_TileMap.getStandGrid(_target.rTrans.position);
										path = Ai_Generic.findPath(grid1, grid2, Game_TileMap_Grid.isBlocked_withObj, 496);
										if (path == null || path.Count == 0)
										{
											_role.changeAni();
											yield return coStay(0.5f);
											break;
										}
										yield return null;
										continue;
									}
								}
								
								// The position is snapped to terrain height, and updateGrid keeps
								// the role's grid occupancy in step with it.
								nextPos = Game_ExFunc.fitOnTerrain(nextPos);
								_role.rTrans.position = nextPos;
								_role.updateGrid();
							}
							else
							{
								var nextPos = targetPos;
								nextPos = Game_ExFunc.fitOnTerrain(nextPos);
                                
								// Waypoint reached: drop it without moving this frame.
								path.RemoveFirst();
								continue;
							}
						}
                        
						_role.changeAni(_role.getBaseAni(eAniTypeBase.move));
						pathTimeOut -= Glb.rGameDTime;

						yield return null;
					}

					if (path == null || path.Count < 1)
					{
						if (castSkill != null && !isTargetOutAtkRange(castSkill, _target))
						{
							_role.changeAni();
						}
					}

					// The approach ran out of time: give up this command, move to the next and
					// refill the budget.
					if (pathTimeOut < 0.001f)
					{
						castSkill = null;
						++cmdIndex;
						pathTimeOut = _cmdTimeOut;
					}

					yield return null;
				}
				else
				{
					// Already in range: use the skill now, or stand 0.3 s and retry on the next
					// pass.
					if(castSkill.canUse() && castSkill.use())
					{
						castSkill = null;
						++cmdIndex;
						yield return null;
						continue;
					}
				
					_role.changeAni();
					yield return new WaitForSeconds(0.3f);
				}
			}
		}
		
		/// <summary>
		/// Returns false as soon as the role is within _disLimit plus radius of any live area.
		/// Otherwise it stores the nearest area position in _closestWebPos and returns true.
		/// Example: _disLimit 6 and radius 2 give a limit of 8, so a role 10 away is outside.
		/// </summary>
		private bool isOutWeb()
		{
			if (_areaList == null)
			{
				//读取自己增加视野的技能释放物
				_areaList = _role.GetComponentInChildren<Game_RoleSkill_AddArea>().rAreaList;
			}

			var _pos = _role.rTrans.position;
			var minDistSqr = 10000000f;
			var hasArea = false;
			foreach (var web in _areaList)
			{
				// Unity's bool conversion skips destroyed area objects.
				if (web)
				{
					hasArea = true;
					var webPos = web.rTrans.position;
					var dirToWeb = webPos - _pos;
					dirToWeb.y = 0f;
					var disSqr = dirToWeb.sqrMagnitude;
					var disLimit = _disLimit + (web as Game_CastObj_CheckAreaWithAddBuff).getRadius();
					if (disSqr > disLimit * disLimit)
					{
						if (disSqr < minDistSqr)
						{
							minDistSqr = disSqr;
							_closestWebPos = webPos;
						}
					}
					else
					{
						return false;
					}
				}
			}
			
			//连网都没有的情况，直接跟出生点比
			if (!hasArea)
			{
				// With no live area, the check falls back to _closestWebPos, initially the spawn
				// point, using _disLimit alone.
				var dirToWeb = _closestWebPos - _pos;
				dirToWeb.y = 0f;
				var disSqr = dirToWeb.sqrMagnitude;
				var disLimit = _disLimit;
				return disSqr > disLimit * disLimit;
			}

			return true;
		}

		//走过去
		private IEnumerator coMove(Vector3 targetPos, bool endStay = true)
		{
			// The first path follows the passObjBlock setting. If it fails, a second search
			// ignores objects with a larger limit. Waypoints are grid centres, except that the
			// last grid aims at the exact targetPos. Any blocked step or inability to act drops to
			// idle.
			var grid = Game_TileMap.getStandGrid(_role.rTrans.position);
			var targetGrid = Game_TileMap.getStandGrid(targetPos);
			var movePath = Ex.getPropBool(_role.getFData(), eRolePropType.passObjBlock) ? Ai_Generic.findPath(grid, targetGrid, Game_TileMap_Grid.isBlocked, 512) :
			Ai_Generic.findPath(grid, targetGrid, Game_TileMap_Grid.isBlocked_withObj, 512);

			if (movePath == null || movePath.Count == 0)
			{
				//有障碍物导致寻路失败，试试无视障碍物的寻路吧
				movePath = Ai_Generic.findPath(grid, targetGrid, Game_TileMap_Grid.isBlocked, 1024);
				if (movePath == null || movePath.Count == 0)
				{
					_role.changeAni();
					yield return coStay(0.1f);
					changeAi(coIdle());
					yield break;
				}
			}
			
			var nextGrid = movePath.First.Value as Game_TileMap_Grid;
			
			while (nextGrid != null)
			{
				//对方不能行动的时候，么有办法走了
				if (!_role.canAction())
				{
					changeAi(coIdle());
					yield break;
				}

				//计算方向
				Vector3 dir;
				// The final grid aims at the exact destination instead of its centre.
				if (nextGrid != targetGrid)
				{
					dir = (nextGrid.rCenterPos - _role.rTrans.position);
				}
				else
				{
					dir = targetPos - _role.rTrans.position;
				}

				dir.y = 0f;
				var dirNor = dir.normalized;
				_role.rwDir = dirNor;

				var moveSpd = _role.getMoveSpd();
				var moveVal = moveSpd * Glb.rGameDTime;
				var dirVal = dirNor * moveVal;
				if (dir.sqrMagnitude > moveVal * moveVal)
				{
					var nextPos = _role.rTrans.position + dirVal;
					var checkGrid = Game_TileMap.getStandGrid(nextPos);
					var checkRole = checkGrid != null ? checkGrid.rwObj as Game_Role : null;
					//如果目的地不可行走，就不走了
					if (checkGrid == null || checkGrid.rwObj == Const._objEmpty || checkGrid.rwObj == Const._objTemp)
					{
						//目的地就是当前要走到位置
						if (nextGrid == checkGrid)
						{
							changeAi(coIdle());
							yield break;
						}
                        
						//排除掉最新障碍物，说明搜路过时了
						if (nextGrid.rwObj != null)
						{
							changeAi(coIdle());
							yield break;
						}
					}
					
					//自身可以穿透道具
					else if (Ex.getPropBool(_role.getFData(), eRolePropType.passObjBlock) == false && checkRole != null && checkRole != _role && checkRole.gameObject.layer != _role.gameObject.layer)
					{
						// Unless the role can pass objects, a role on another layer in the way
						// ends the walk. Roles on the same layer do not.
						changeAi(coIdle());
						yield break;
					}

					nextPos = Game_ExFunc.fitOnTerrain(nextPos);
					
					_role.rTrans.position = nextPos;
					_role.changeAni(_role.getBaseAni(eAniTypeBase.move));
				}
				else
				{
					// When the last waypoint is popped, nextGrid becomes null and the walk loop
					// ends.
					movePath.RemoveFirst();
					nextGrid = movePath.Count > 0 ? movePath.First.Value as Game_TileMap_Grid : null;
					continue;
				}
				yield return null;
			}
			
			if (endStay)
			{
				_role.changeAni();
				yield return new WaitForSeconds(0.5f);
			}
			
			changeAi(coIdle());
		}

		/// <summary>
		/// Waits one frame, then picks a map. With no grid or an invisible map it uses the closest
		/// map. With a blocked grid not marked temp it uses the grid's own map. Otherwise it idles.
		/// It then walks straight, without pathfinding, to that map's nearest stand grid centre.
		/// </summary>
		private IEnumerator coBackTerrain()
		{
			yield return null;

			var tarPos = Vector3.zero;
			
			Game_TileMap tar = null;
			var grid = Game_TileMap.getStandGrid(Game_ExFunc.fitOnTerrain(_role.rTrans.position));
			if (grid == null || (grid.rMap != null && !grid.rMap.rIsVisible))
			{
				tar = Game_TileMap.getCloseMap(_role.rTrans.position);
			}
			else if (grid.isBlocked())
			{
				if (grid.rwObj != Const._objTemp)
				{
					//排除掉最新障碍物，
					tar = grid.rMap;
				}
			}

			if (tar == null)
			{
				_role.changeAni();
				yield return coStay(0.1f);
				changeAi(coIdle());
				yield break;
			}

			tarPos = tar.getClosetStandGrid(_role.rTrans.position).rCenterPos;

			while (true)
			{
				var moveSpd = _role.getMoveSpd();
				var moveVal = moveSpd * Glb.rGameDTime;
				var dir = tarPos - _role.rTrans.position;
				dir.y = 0f;
				_role.rwDir = dir.normalized;
				if (dir.sqrMagnitude > moveVal * moveVal)
				{
					var nextPos = _role.rTrans.position + _role.rwDir * moveVal;
					nextPos = Game_ExFunc.fitOnTerrain(nextPos);

					_role.rTrans.position = nextPos;
					_role.changeAni(_role.getBaseAni(eAniTypeBase.move));
				}
				else
				{
					var nextPos = Game_ExFunc.fitOnTerrain(tarPos);
					_role.rTrans.position = nextPos;
					_role.changeAni();
					yield return coStay(0.1f);
					changeAi(coIdle());
					yield break;
				}

				yield return null;
			}
		}
	}
}
