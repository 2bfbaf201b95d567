/*
 * Runs an octopus action skill in three phases: a cast that raises two tentacle walls, a timed
 * phase where each hand attacks on its own, and an end clip. coAction picks two hands by the
 * target's quadrant; the first "ji_fang" event spawns the walls and marks the tile grids under
 * them as occupied, recording both in lists that clearBlockFx and clearBlockLogic later undo.
 * During _blockTime, updateHandInfo counts down per-hand timers in _handTimeDic and calls
 * findTarget and atkTarget when one expires. Start creates one hint effect per hand, and the hints
 * are parked off-screen rather than destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CommonCode;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace JalmeDex
{
	/// <summary>
	/// 章鱼卷手技能
	/// </summary>
	public class Game_RoleSkill_Octopus_tentacle : Game_RoleSkill
	{
		[Header("------")]
		[SerializeField]
		private string _clipCast;
		[SerializeField]
		private string _clipLoop;
		[SerializeField]
		private string _clipEnd;
		[SerializeField]
		private string _aniHandIn;
		[SerializeField]
		private string _aniHandAtk;
		[SerializeField]
		private float _blockTime = 10f;
		[SerializeField]
		private float _checkInv = 1f;
		[SerializeField]
		private float _atkDis = 36f;
		[SerializeField]
		private float _atkWidth = 3f;
		[SerializeField]
		private float _tentacleLength = 10f;
		[SerializeField]
		private float _blockAngle = 40f;
		[SerializeField]
		private RefGameObject _pfbTentacle;
		[SerializeField]
		private RefGameObject _pfbFxSmoke;
		[SerializeField]
		private RefGameObject _pfbFxAtkHint;
		[SerializeField]
		private RefGameObject _pfbFxHitGround;
		[SerializeField]
		private Game_RoleAudio _sndHit;
		/// <summary>
		/// Parking spot for hint effects: moving them here hides them without destroying the pooled
		/// objects.
		/// </summary>
		private static readonly Vector3 _outScreen = new Vector3(0f, 1000, 0f);
		/// <summary>
		/// Grids whose rwObj was set to block movement; clearBlockLogic resets them to null and
		/// empties the list.
		/// </summary>
		private List<Game_TileMap_Grid> _gridList = new List<Game_TileMap_Grid>(20);
		/// <summary>
		/// Half-width of each hand's search sector is _angle / 2; with four hands _angle is 90, so
		/// each hand covers 45 degrees either side of its original direction.
		/// </summary>
		private float _angle;
		/// <summary>
		/// Seconds until each hand may search again; any value not above zero means it searches on
		/// the next update.
		/// </summary>
		private Dictionary<Octopus_hand, float> _handTimeDic = new Dictionary<Octopus_hand, float>();
		/// <summary>
		/// One pooled hint effect per hand, created in Start and destroyed in OnDestroy.
		/// </summary>
		private Dictionary<Octopus_hand, GameObject> _hintFxDic = new Dictionary<Octopus_hand, GameObject>();
		private Octopus_hand[] _hands;
		/// <summary>
		/// Wall effects spawned by makeBlockFx, sunk and destroyed by clearBlockFx.
		/// </summary>
		private List<GameObject> _tentacleArray = new List<GameObject>();

		protected void Update()
		{
			updateCd();
		}

		public override bool isActionSkill()
		{
			return true;
		}

		public override bool canUse()
		{
			//非基础攻击时， 不受下面检查的影响
			if(getFormType() != eRoleSkill_FormType.none)
			{
				//一些特定技能无视这里的条件
				return true;
			}

			// The disableActionSkill property is read as a flag: any value above 0.5 blocks the
			// skill.
			if(Ex.getProp(_role.getFData(), eRolePropType.disableActionSkill, _role) > 0.5f)
			{
				return false;
			}

			if(!isCdOK())
			{
				return false;
			}

			if (!isManaOk())
			{
				return false;
			}

			return true;
		}

		public override bool use(bool isKeyDown = true, params object[] msgData)
		{
			//非基础攻击时
			if(getFormType() != eRoleSkill_FormType.none)
			{
				//发到基础攻击里
				if (!_role.action(this, null))
				{
					return false;
				}
				return true;
			}

			//松按键时
			if (!isKeyDown)
			{
				//暂定不处理
				return false;
			}

			// The target comes only from the AI, so a role without rAi or without a current target
			// cannot start the skill.
			Game_Role target = (_role.rAi != null ? _role.rAi.rwTarget : null);
			if(target == null)
			{
				return false;
			}

			if (!_role.action(this, target))
			{
				return false;
			}

			return true;
		}

		private void Start()
		{
			// The role must carry UnityAnimation_Octopus; setBlockInfo later indexes hands 0 to 3,
			// so at least four hands are expected.
			_hands = _role.GetComponent<UnityAnimation_Octopus>().getHandsList();
			foreach (var hand in _hands)
			{
				// -1 makes each hand search on its first update.
				_handTimeDic.Add(hand, -1);
				var fx = Instantiate(_pfbFxAtkHint.loaded, _outScreen, Quaternion.identity);
				_hintFxDic.Add(hand, fx);
			}

			_angle = 360f / _hands.Length;
		}

		public override IEnumerator coAction(Game_Role target)
		{
			// Cooldown and mana are charged up front, before any animation plays.
			cdReset(true);
			costMana();
			foreach(var hand in _hands)
			{
				hand.playClipIdle();
				// Resetting timers to -1 lets every hand look for a target as soon as the blocking
				// phase begins.
				_handTimeDic[hand] = -1;
			}
			
			fireEvts("run", _role, target, this);
			_role.notify("msg_on_skillEvt", _role, target, this, "run");

			playAniWithEvts(_role, _clipCast, null, null, () =>
			{
				_role.changeAni(_clipLoop, true);
			});

			// The target must be non-null here; use guarantees this for the normal path.
			stBlockInfo blockInfo = setBlockInfo(_role.rTrans.position, target.rTrans.position);
			playHandAni(blockInfo);

			// The hand-attack loop starts only after the first chosen hand's entry animation has
			// had time to play.
			yield return new WaitForSeconds(blockInfo.hands[0].getAniTime(_aniHandIn));
			float blockTimeStamp = _blockTime;
			while(blockTimeStamp > 0)
			{
				// Counts down in game time (Glb.rGameDTime), so the phase follows the game clock
				// rather than Unity's frame time.
				blockTimeStamp -= Glb.rGameDTime;
				updateHandInfo();
				yield return null;
			}
			foreach (var hand in _hands)
			{
				// Timers are reset so no hand keeps a stale countdown into the next cast.
				_handTimeDic[hand] = -1;
			}
			clearBlockFx();
			clearBlockLogic();

			// Waits for the full end clip, whose length playAniWithEvts returns, before the normal
			// stop.
			yield return new WaitForSeconds(playAniWithEvts(_role, _clipEnd));
			stopAction(false);
		}

		public override void stopAction(bool isCancel)
		{
			// A finished run has already cleared the walls in coAction, so only a cancel clears
			// them here.
			if(isCancel)
			{
				clearBlockFx();
				clearBlockLogic();
			}
			
			foreach (var hand in _hands)
			{
				hand.playClipIdle();
				// Hints are hidden even on a normal stop, since a hand may have been mid-attack.
				closeHint(hand);
			}
			fireEvts("end", _role, null, this, isCancel);
			_role.notify("msg_on_skillEvt", _role, null, this, "end");
		}

		private void OnDestroy()
		{
			foreach(var hand in _hands)
			{
				Ex_GameObject.safeDestory(_hintFxDic[hand]);
			}
			_hintFxDic.Clear();
			_handTimeDic.Clear();
		}

		private struct stBlockInfo
		{
			public Octopus_hand[] hands;
			public float rotAngle;

			public stBlockInfo(Octopus_hand handOne, Octopus_hand handTwo, float degree) { hands = new Octopus_hand[2] { handOne, handTwo }; rotAngle = degree; }
		}
		private stBlockInfo setBlockInfo(Vector3 rolePos, Vector3 targetPos)
		{
			if(targetPos.x > rolePos.x && targetPos.z > rolePos.z)
			{
				// Quadrants are by sign of x and z offset: target at +x,+z uses hands 3 and 0. Any
				// tie on x or z falls through to the last case, hands 2 and 3.
				return new stBlockInfo(_hands[3], _hands[0], -45f);
			}
			else if (targetPos.x < rolePos.x && targetPos.z > rolePos.z)
			{
				return new stBlockInfo(_hands[0], _hands[1], 45f);
			}
			else if (targetPos.x < rolePos.x && targetPos.z < rolePos.z)
			{
				return new stBlockInfo(_hands[1], _hands[2], 135f);
			}
			else
			{
				return new stBlockInfo(_hands[2], _hands[3], -135f);
			}
		}

		private void playHandAni(stBlockInfo blockInfo)
		{
			fireEvts("shake", _role, null, this);

			//特效触发和技能逻辑触发都依赖于动画事件，动画时间不确定， 强绑定有风险
			bool isBlocked = false;
			// Runs from an animation event of both chosen hands, so the flag keeps the walls from
			// being built twice.
			Action doBlock = () => {
				//只做一次Block
				if(isBlocked)
				{
					return;
				}
				isBlocked = true;

				Vector3 centerPos = _role.rTrans.position;
				if (Game_Level.rwInst.rPlayer != null)
				{
					//目标拉出点
					centerPos += (centerPos - Game_Level.rwInst.rPlayer.rTrans.position).normalized * 6;
				}
				// getStandGrid is dereferenced directly here, so the shifted center must lie on a
				// grid.
				centerPos = Game_ExFunc.fitOnTerrain(Game_TileMap.getStandGrid(centerPos).rCenterPos);
				
				Vector3 roleDir = _role.rTrans.position - centerPos;
				roleDir.y = 0;
				if (Game_Level.rwInst.rPlayer != null)
				{
					//朝着玩家方向放章鱼卷
					roleDir = Game_Level.rwInst.rPlayer.rTrans.position - centerPos;
					roleDir.y = 0;
					roleDir.Normalize();
				}
				// Rotates roleDir about the vertical axis by plus and minus half of _blockAngle.
				// With _blockAngle 40 and roleDir (0,0,1), dir is about (0.342,0,0.940) and
				// dirOther about (-0.342,0,0.940): two walls 40 degrees apart.
				float rad = _blockAngle * 0.5f * Mathf.Deg2Rad;
				Vector3 dir = new Vector3(Mathf.Sin(rad) * roleDir.z + Mathf.Cos(rad) * roleDir.x, 0, Mathf.Cos(rad) * roleDir.z - Mathf.Sin(rad) * roleDir.x);
				rad = -rad;
				Vector3 dirOther = new Vector3(Mathf.Sin(rad) * roleDir.z + Mathf.Cos(rad) * roleDir.x, 0, Mathf.Cos(rad) * roleDir.z - Mathf.Sin(rad) * roleDir.x);
				makeBlockFx(centerPos, dir.normalized);
				makeBlockLogic(centerPos, dir.normalized);
				makeBlockFx(centerPos, dirOther.normalized);
				makeBlockLogic(centerPos, dirOther.normalized);
			};

			foreach (var hand in blockInfo.hands)
			{
				// Restores each hand to its rest facing before the entry animation, since
				// atkTarget may have turned it.
				hand.transform.right = hand.getOriDir();
				hand.playAni(_aniHandIn, false, (key) => {
					if(key.Equals("ji_fang"))
                    {
						doBlock();
					}
				});
			}			
		}

		private void makeBlockLogic(Vector3 startPos, Vector3 dir)
		{
			//产生单侧的区域，长度计算为2D的长度
			float step = 3;
			// Samples every 3 units up to _tentacleLength + 3; with length 10 that is distances 0,
			// 3, 6, 9 and 12, five samples.
			float disTotal = _tentacleLength + step;
			float dis = 0;
			Vector3 startCenterPos = Game_ExFunc.fitOnTerrain(startPos);
			//按好站立的点吧
			Game_TileMap_Grid startGrid = Game_TileMap.getStandGrid(startCenterPos);
			if(startGrid != null && startGrid.rwTile != null)
			{
				// Later offsets are measured from a grid center, not the raw start point.
				startCenterPos = startGrid.rCenterPos;
			}
			Vector3 disPos = Vector3.zero;
			Vector3 disPosZ = Vector3.zero;
			bool hasPlayer = (Game_Level.rwInst.rPlayer != null);
			Vector3 playerPos = Vector3.zero;
			if (hasPlayer)
			{
				playerPos = Game_Level.rwInst.rPlayer.rTrans.position;
			}
			while (dis < disTotal)
			{
				Vector3 testPos = Game_ExFunc.fitOnTerrain(startPos + dir * dis);
				dis += step;
				Game_TileMap_Grid grid = Game_TileMap.getStandGrid(testPos);
				// Positions off the tile map are skipped, so a wall can have gaps where there is
				// no tile.
				if (grid == null || grid.rwTile == null)
				{
					continue;
				}
				// Marking rwObj with Const._objTemp is what makes a grid count as blocked;
				// clearBlockLogic undoes it.
				grid.rwObj = Const._objTemp;
				_gridList.Add(grid);
				if (hasPlayer)
				{
					//有玩家，则放到玩家的那个区域重景
					disPos = grid.rCenterPos - startCenterPos;
					// A squared jump above 10 (about 3.16 units) between consecutive grid centers
					// means the line stepped across both axes; an extra grid is filled along one
					// axis only.
					if (disPos.sqrMagnitude > 10)
					{
						disPosZ = disPos;
						disPosZ.x = 0;
						disPos.z = 0;
						//离玩家更近的那个轴向
						if ((startCenterPos + disPosZ - playerPos).sqrMagnitude < (startCenterPos + disPos - playerPos).sqrMagnitude)
                        {
							disPos = disPosZ;
                        }
						Game_TileMap_Grid gridOther = Game_TileMap.getStandGrid(startCenterPos + disPos);
						if (gridOther == null || gridOther.rwTile == null)
						{
							continue;
						}
						gridOther.rwObj = Const._objTemp;
						_gridList.Add(gridOther);
					}						
					startCenterPos = grid.rCenterPos;
				}
			}
		}

		private void makeBlockFx(Vector3 startPos, Vector3 dir)
		{
			if(_pfbTentacle.loaded == null)
			{
				return;
			}
			Vector3 startCenterPos = startPos;
			// Starts 5 units below the target point and tweens up over one second, so the wall
			// appears to rise.
			startCenterPos.y -= 5;
			var fx = Instantiate(_pfbTentacle.loaded, startCenterPos, Quaternion.identity);
			fx.transform.right = dir;
			_tentacleArray.Add(fx);
			fx.transform.DOMove(startPos, 1f);

			if (_pfbFxSmoke.loaded != null)
			{
				// The smoke effect is sized by _tentacleLength and faces the same way as the wall.
				Game_ExFunc.instFxAOE(_pfbFxSmoke.loaded, _tentacleLength, startPos).transform.right = dir;
			}
		}

		private void clearBlockLogic()
		{
			foreach (var grid in _gridList)
			{
				grid.rwObj = null;
			}
			_gridList.Clear();
		}

		private void clearBlockFx()
		{
			foreach (var blockFx in _tentacleArray)
			{
				if (blockFx == null)
				{
					continue;
				}
				// Stops any rise tween still running so it does not fight the sink tween, which
				// moves to world height -5 before destroying.
				blockFx.transform.DOKill();
				blockFx.transform.DOMoveY(-5, 1).OnComplete(delegate()
				{
					Ex_GameObject.safeDestory(blockFx);
				});
			}
			// The list is emptied at once; the tween callbacks keep their own references to
			// destroy each object.
			_tentacleArray.Clear();
		}

		private void updateHandInfo()
		{
			foreach (var one in _hands)
			{
				float time = _handTimeDic[one];
				if(time > 0)
				{
					_handTimeDic[one] -= Glb.rGameDTime;
				}
				else
				{
					// Each hand searches only within its own sector around getOriDir, not toward
					// where it currently faces.
					Game_Role target = findTarget(one.getOriDir());
					if(target == null)
                    {
						// With no target found, the hand waits _checkInv seconds before searching
						// again.
						_handTimeDic[one] = _checkInv;
					}
					else
                    {
						atkTarget(one, target);
					}
				}
			}
		}

		private Game_Role findTarget(Vector3 dir)
		{
			Game_Role target = null;
			// disMin holds a squared distance, compared with sqrMagnitude below.
			float disMin = 100000000;
			Vector3 centerPos = _role.rTrans.position;
			Func<Game_Role, bool> checkValid = (hitOne) => {
				if (hitOne == null || !hitOne.rIsAlive)
				{
					return false;
				}
				if (!checkDir(hitOne, dir))
				{
					return false;
				}

				return true;
			};

			Action<Game_Role, Game_Role[]> checkDelegate = (hitOne, hitList) =>
			{
				Vector3 disPos = hitOne.rTrans.position - centerPos;
				if (disPos.sqrMagnitude < disMin)
				{
					disMin = disPos.sqrMagnitude;
					target = hitOne;
				}
			};

			// Only living roles inside the hand's sector and within _atkDis are considered; the
			// closest by squared distance from the role wins.
			checkArea(_role, _atkDis, centerPos, checkValid, checkDelegate, true);
			return target;			
		}

		private bool checkDir(Game_Role target, Vector3 dir)
		{
			Vector3 disPos = target.rTrans.position - _role.rTrans.position;
			// The height difference is dropped, so only the horizontal angle is tested.
			disPos.y = 0;
			disPos.Normalize();
			float disAngle = Vector3.Angle(disPos, dir);
			if(disAngle > _angle / 2)
			{
				return false;
			}
			return true;
		}

		private void atkTarget(Octopus_hand hand, Game_Role target)
		{
			// Busy time is the attack clip length plus _checkInv, e.g. 1.5 + 1 = 2.5 seconds
			// before the next search.
			_handTimeDic[hand] = hand.getAniTime(_aniHandAtk) + _checkInv;

			Vector3 dir = target.rTrans.position - hand.transform.position;
			dir.y = 0;
			dir = dir.normalized;
			hand.transform.right = dir;
			makeHint(hand);
			hand.playAni(_aniHandAtk, false, (key) => {
				if (key.Equals("da"))
				{
					Ex.fmod_play(_sndHit, _role);
					// Damage, hit effect and hint removal all wait for the "da" event of the
					// attack clip.
					atkEvt(hand.transform.position, dir);
					makeFxHit(hand.transform.position, dir);
					closeHint(hand);
				}
			});
			hand.endIdle();
		}

		private void makeHint(Octopus_hand hand)
		{
			GameObject hint = _hintFxDic[hand];
			hint.transform.position = hand.transform.position;
			// Scales the hint to half the attack length and half its width, e.g. 36 and 3 give 18
			// and 1.5.
			hint.transform.localScale = new Vector3(_atkDis / 2, 1, _atkWidth / 2);
			hint.transform.right = hand.transform.right;
		}

		private void makeFxHit(Vector3 pos, Vector3 dir)
		{
			if(_pfbFxHitGround.loaded == null)
			{
				return;
			}
			Game_ExFunc.instFxAOE(_pfbFxHitGround.loaded, _atkDis, pos).transform.right = dir;
		}

		private void closeHint(Octopus_hand hand)
		{
			_hintFxDic[hand].transform.position = _outScreen;
		}

		private void atkEvt(Vector3 pos, Vector3 dir)
		{
			// Collects enemies in a strip of half-width _atkWidth / 2 and length _atkDis along dir
			// from the hand.
			Game_Role[] roleList = getTargetListByForward(Game_ExFunc.getOppositeLayerE(_role), pos, _atkWidth / 2, dir, _atkDis);
			if(roleList.Length == 0)
			{
				return;
			}

			foreach (var target in roleList)
			{
				if (target == null || !target.rIsAlive)
				{
					continue;
				}
				Vector3 disPos = target.rTrans.position - pos;
				if(disPos == Vector3.zero)
                {
					// A target exactly at the hand gets the attack direction, so onHit never
					// receives a zero vector.
					disPos = dir;
				}
				onHit(_role, target, this, 0, disPos);
			}
		}
	}
}
